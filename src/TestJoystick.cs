/*
 * Live joystick test view: while bAutoCheck is set, each frame reads six raw axes, shows four of
 * them as numbers from 0 to 255, moves indicator transforms and colours pressed buttons red.
 * Enabling the component resets all readouts to centre first.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestJoystick : MonoBehaviour {

    public Text[] txtButtons;
    public Image[] imgButtons;

    public Text txtAsixX;
    public Text txtAsixY;
    public Text txtAsixZ;
    public Text txtAsixZR;

    public Transform tfAsixXY;
    public Transform tfAsixZ;
    public Transform tfAsixZR;
    public Transform tfAsixVision;


    /// <summary>
    /// When false, Update and OnEnable do nothing, but Check and Reset can still be called
    /// directly.
    /// </summary>
    public bool bAutoCheck = false;

    float x = 0;
    float y = 0;
    float z = 0;
    float zr = 0;

    float visionX = 0;
    float visionY = 0;
    void Start () {
		
	}

    private void OnEnable()
    {
        if (bAutoCheck)
            Reset();
    }

    // Update is called once per frame
    void Update () {
        if (bAutoCheck)
            Check();
	}

    public void Reset()
    {
        // 127 is the displayed centre, the value Check shows for a raw axis of 0.
        txtAsixX.text = "127";
        txtAsixY.text = "127";
        txtAsixZ.text = "127";
        txtAsixZR.text = "127";

        tfAsixXY.localPosition = Vector3.zero;
        tfAsixZ.localPosition = Vector3.zero;
        tfAsixZR.localPosition = Vector3.zero;
        tfAsixVision.localPosition = Vector3.zero;

        for(int i= 0;i < imgButtons.Length; i++)
        {
            imgButtons[i].color = Color.white;
            txtButtons[i].color = Color.white;
        }
    }

    public void Check()
    {
        x = Input.GetAxisRaw("Horizontal");
        y = Input.GetAxisRaw("Vertical");
        z = Input.GetAxisRaw("3rdAxis");
        zr = Input.GetAxisRaw("4thAxis");
        visionX = Input.GetAxisRaw("5thAxis");
        visionY = Input.GetAxisRaw("6thAxis");
        // Maps the range -1 to 1 as 127 + v * 128 clamped to 0 to 255, so -1 gives 0, 0 gives 127
        // and 1 gives 255.
        txtAsixX.text = string.Format("{0:d}", (int)Mathf.Clamp(127 + x * 128, 0, 255));
        txtAsixY.text = string.Format("{0:d}", (int)Mathf.Clamp(127 + y * 128, 0, 255));
        txtAsixZ.text = string.Format("{0:d}", (int)Mathf.Clamp(127 + z * 128, 0, 255));
        txtAsixZR.text = string.Format("{0:d}", (int)Mathf.Clamp(127 + zr * 128, 0, 255));

        // The stick and the Z pair move up to 165 units, with Z and ZR inverted, and the vision
        // pair moves up to 60.
        tfAsixXY.localPosition = new Vector3(x * 165, y * 165, 0);
        tfAsixZ.localPosition = new Vector3(0, -z * 165, 0);
        tfAsixZR.localPosition = new Vector3(0, -zr * 165, 0);
        tfAsixVision.localPosition = new Vector3(visionX * 60, visionY * 60, 0);
        CheckJoyStickButtons();
    }

    private void CheckJoyStickButtons()
    {
        // txtButtons is indexed in step with imgButtons and needs at least as many entries.
        for (int i = 0; i < imgButtons.Length; i++)
        {
            bool bClicked = false;
            for (int j=0;j<8;j++)
            {
                // In Unity's KeyCode enum JoystickButton0 is 330 and each numbered joystick spans
                // 20 codes, so j = 1 and i = 2 checks 352; a press on any of the eight joysticks
                // lights button i, and i must stay below 20 to remain within one block.
                if (Input.GetKey(KeyCode.JoystickButton0 + j * 20 + i))
                {
                    imgButtons[i].color = Color.red;
                    txtButtons[i].color = Color.red;
                    bClicked = true;
                    break;
                }
            }
            if(!bClicked)
            {
                imgButtons[i].color = Color.white;
                txtButtons[i].color = Color.white;
            }
        }
    }
}
