/*
 * Highlights the chosen player's button and resets all the others.
 */
using UnityEngine;
using UnityEngine.UI;
public class PlayerSelect : MonoBehaviour {

    public Button[] btnPlayers;
    public Text txtPayerName;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// The id becomes GData.currPlayer. The chosen button gets its pressed colour with black text
    /// and the rest get their normal colour with white text; an id outside the array leaves every
    /// button normal.
    /// </summary>
    public void SetPlayer(int id)
    {
        GData.currPlayer = id;
        for (int i = 0; i < btnPlayers.Length;i++)
        {
            if (id == i)
            {
                btnPlayers[i].GetComponent<Image>().color = btnPlayers[i].colors.pressedColor;
                btnPlayers[i].GetComponentInChildren<Text>().color = Color.black;
            }
            else
            {
                btnPlayers[i].GetComponent<Image>().color = btnPlayers[i].colors.normalColor;
                btnPlayers[i].GetComponentInChildren<Text>().color = Color.white;
            }
        }
    }
}
