/*
 * Clicking a mode button stores its index in the shared GData.currMode, then shows that button's
 * caption and the device's PRODUCT_NAME, and shows that mode's controller panel. Clicking the mode
 * that is already active changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeSelect : MonoBehaviour {

    public Button[] btnModes;
    public PannelSelect PannelSel;
    public Text txtCurrModeTips;
    public Text txtProductName;

	// Use this for initialization
	void Start () {
        txtCurrModeTips.text = "NONE";
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnClickMode(int id)
    {
        if (GData.currMode == id)
            return;

        GData.currMode = id;
        txtCurrModeTips.text = btnModes[GData.currMode].GetComponentInChildren<Text>().text;
        txtProductName.text = GData.PRODUCT_NAME[0];
        PannelSel.OnChangeMode();
    }

}
