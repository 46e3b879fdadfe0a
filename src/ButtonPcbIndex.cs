/*
 * Drives one board-pin button through three states: empty, waiting for a key, and bound to a key.
 * A click toggles the button between empty and waiting; the waiting pin is GData.currSetPcbIndex,
 * the one the panels bind. It also clears this player's stored pin entry and sends the cleared pin
 * to the device through GApi. Entering the waiting state first
 * unbinds any held key from the panel that matches GData.currMode (keyboard, DirectInput or Xbox).
 * SetKeyValue records a key and takes its name from that mode's name table, and state 2 displays
 * that name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPcbIndex : MonoBehaviour
{
    public string pcbPinName;
    public Sprite sptPcbPin;
    public PannelMk pannelMk;
    public PannelDm pannelDm;
    public PannelX pannelX;
    public Transform tfPressFrame;
    /// <summary>
    /// Starts at -1 so the SetButton(0) call in Start is not skipped by the same-state check.
    /// </summary>
    private int state = -1;
    private int keyValue = -1;
    void Start()
    {
        SetButton(0);
    }

    void Update()
    {
    }

    /// <summary>
    /// Returns at once when st equals the current state, so calling state 2 again with another
    /// colorIdx does not repaint an already bound button.
    /// </summary>
    public void SetButton(int st, int colorIdx = 0)
    {
        if (state == st) return;
        state = st;
        switch (state)
        {
            case 0:
                GetComponent<Image>().color = GetComponent<Button>().colors.normalColor;
                GetComponentInChildren<Text>().text = "Empty";
                GetComponentInChildren<Text>().color = Color.white;

                SetKeyValue(-1);
                break;
            case 1:
                GetComponent<Image>().color = GetComponent<Button>().colors.normalColor;
                GetComponentInChildren<Text>().text = "Press\nany key";
                GetComponentInChildren<Text>().color = Color.white;

                if (keyValue >= 0)
                {
                    if (GData.currMode == 0)
                        pannelMk.OnUnbindKey(keyValue);
                    else if (GData.currMode == 1)
                        pannelDm.OnUnbindKey(keyValue);
                    else if (GData.currMode == 2)
                        pannelX.OnUnbindKey(keyValue);
                }
                SetKeyValue(-1);
                break;
            case 2:
                // colorIdx 0 paints the pressed colour; any other value paints the highlighted
                // colour.
                if (colorIdx == 0)
                    GetComponent<Image>().color = GetComponent<Button>().colors.pressedColor;
                else
                    GetComponent<Image>().color = GetComponent<Button>().colors.highlightedColor;

                if (sptPcbPin == null)
                {
                    GetComponentInChildren<Text>().text = pcbPinName;
                    GetComponentInChildren<Text>().color = Color.black;
                }
                else
                {
                    GetComponent<Image>().sprite = sptPcbPin;
                    GetComponentInChildren<Text>().text = string.Empty;
                }
                break;
        }
    }
    
    
    public void OnClickButton(int id)
    {
        // Empty goes to waiting and waiting goes to empty; bound (2) also goes to waiting, since
        // (2+1)%2 is 1.
        int nextState = (state + 1) % 2;

        SetButton(nextState);
        if (nextState == 1)
        {
            GData.currSetPcbIndex = id;
            GData.currPcbButton = GetComponent<Button>();
        }
        else if (GData.currPcbButton == GetComponent<Button>())
        {
            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
        
        if (nextState == 0 || nextState == 1)
        {
            if (GData.currPlayer >= 0 && id >= 0)
            {
                GData.pcbIndexData[GData.currPlayer, id].validValue = 0;
                GData.pcbIndexData[GData.currPlayer, id].devType = 0;
                GData.pcbIndexData[GData.currPlayer, id].funType = 0;
                GData.pcbIndexData[GData.currPlayer, id].releaseValue = 0;
                // The pin byte packs player and pin: player 1 with id 3 gives 1*16+3+1 = 20.
                GApi.Instance.OnSetRotateDeviceFunction(1, 2, 0, 0, (byte)(GData.currPlayer * GData.PCB_INDEX_NUM + id + 1), 0);
            }
        }
        
    }

    public int GetState()
    {
        return state;
    }
    public void SetKeyValue(int id)
    {
        keyValue = id;
        // A negative id clears the key but leaves pcbPinName unchanged.
        if (id >= 0)
        {
            if (GData.currMode == 0)
                pcbPinName = GData.KEYBOARD_NAMES[id];
            else if (GData.currMode == 1)
                pcbPinName = GData.DINPUT_NAMES[id];
            else if (GData.currMode == 2)
                pcbPinName = GData.XBOX_NAMES[id];
        }
    }
    public void SetPress(int state)
    {
        if (tfPressFrame != null)
        {
            // Scale 0 hides the frame and 1 shows it at full size.
            tfPressFrame.localScale = Vector3.one * state;
        }

    }
}
