/*
 * Switches the main area between the board view and the view for the current mode's controller,
 * and keeps GData.bShowBoard and the toggle button's colour and caption in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class PannelSelect : MonoBehaviour {

    public GameObject[] objBoradPannel;
    public GameObject[] objController;
    public Button btnShowBoard;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Index 0 of objBoradPannel is the board view and index 1 the controller view, and exactly one
    /// is active. While the board shows, the toggle looks pressed and its caption offers the
    /// controller.
    /// </summary>
    public void ShowBoard(bool bShow)
    {
        if (bShow)
        {
            GData.bShowBoard = true;
            objBoradPannel[1].SetActive(false);
            objBoradPannel[0].SetActive(true);
            btnShowBoard.GetComponent<Image>().color = btnShowBoard.colors.pressedColor;
            btnShowBoard.GetComponentInChildren<Text>().color = Color.black;
            btnShowBoard.GetComponentInChildren<Text>().text = "Show Controller";
        }
        else
        {
            GData.bShowBoard = false;
            objBoradPannel[1].SetActive(true);
            objBoradPannel[0].SetActive(false);
            btnShowBoard.GetComponent<Image>().color = btnShowBoard.colors.normalColor;
            btnShowBoard.GetComponentInChildren<Text>().color = Color.white;
            btnShowBoard.GetComponentInChildren<Text>().text = "Show Board";
        }
    }

    /// <summary>
    /// Activates only the controller whose index equals GData.currMode, so currMode must be set
    /// before this call; the controller view is then shown.
    /// </summary>
    public void OnChangeMode()
    {
        for (int i = 0; i < objController.Length; i++)
        {
            if (i == GData.currMode)
            {
                objController[i].SetActive(true);
            }
            else
            {
                objController[i].SetActive(false);
            }
        }
        ShowBoard(false);
    }
}
