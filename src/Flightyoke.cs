/*
 * Runs the flight-yoke calibration page, where a button toggles calibration on the device through
 * GApi and the shared GData.isCorrectData flag. Each frame, while the flag is set, the three
 * samples per axis in GData.correctData are copied into the X, Y and Z text rows and the joystick
 * test is reset. Otherwise the joystick test is checked instead.
 */
using UnityEngine;
using UnityEngine.UI;


public class Flightyoke : MonoBehaviour
{
    public Text[] txtCorrectDataX;
    public Text[] txtCorrectDataY;
    public Text[] txtCorrectDataZ;
    public Text txtCorrectDataButton;
    public TestJoystick tJoystick;
    void Start()
    {
    }

    void Update()
    {
        if (GData.isCorrectData == true)
        {
            for (int i = 0; i < 3; i++)
            {
                txtCorrectDataX[i].text = GData.correctData[0, i].ToString();
                txtCorrectDataY[i].text = GData.correctData[1, i].ToString();
                txtCorrectDataZ[i].text = GData.correctData[2, i].ToString();
            }
            tJoystick.Reset();
        }
        else
        {
            tJoystick.Check();
        }
    }

    public void SetCorrectDataState()
    {
        if (GData.isCorrectData == false)
        {
            GApi.Instance.OnBeginCorrectData();
            GData.isCorrectData = true;
            for (int i = 0; i < 3; i++)
            {
                GData.correctData[0, i] = 0;
                GData.correctData[1, i] = 0;
                GData.correctData[2, i] = 0;
            }

            txtCorrectDataButton.text = "Stop correction";
        }
        else
        {
            GApi.Instance.OnEndCorrectData();
            GData.isCorrectData = false;
            // Zeroes the samples and writes the zeros out here, because Update stops copying them
            // once the flag is false.
            for (int i = 0; i < 3; i++)
            {
                GData.correctData[0, i] = 0;
                GData.correctData[1, i] = 0;
                GData.correctData[2, i] = 0;

                txtCorrectDataX[i].text = GData.correctData[0, i].ToString();
                txtCorrectDataY[i].text = GData.correctData[1, i].ToString();
                txtCorrectDataZ[i].text = GData.correctData[2, i].ToString();
            }
            txtCorrectDataButton.text = "Correction data";
        }
    }

    public void Init()
    {
        // Clears only the flag and the button label and resets the joystick test, without making a
        // GApi call.
        GData.isCorrectData = false;
        txtCorrectDataButton.text = "Correction data";
        tJoystick.Reset();
        
    }


}
