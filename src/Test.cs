/*
 * Shows the smoothed Horizontal and Vertical input axes as X and Y text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Test : MonoBehaviour {

    public Text horTxt;
    public Text verTxt;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        horTxt.text ="X:" +  Input.GetAxis("Horizontal");
        verTxt.text = "Y:" + Input.GetAxis("Vertical");
	}
}
