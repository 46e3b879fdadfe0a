/*
 * Panel of joystick and mouse function buttons that binds one of them to the board input awaiting
 * assignment. A button's image alpha is its state: below 1 means free and opaque means bound, so a
 * button is taken once until OnUnbindKey or ResetAll clears it. A binding writes device type,
 * function type and value into GData.pcbIndexData for the current player and pending input, then
 * updates the pending ButtonPcbIndex and ends the pending selection. OnClickKey also sends the
 * binding to the device through GApi.
 */
using UnityEngine;
using UnityEngine.UI;

public class PannelDm : MonoBehaviour {

    /// <summary>
    /// Filled in Start from child buttons in hierarchy order; that order is the id every method
    /// here receives, so reordering children changes which table entry each id maps to.
    /// </summary>
    private Button[] btns;

	// Use this for initialization
	void Start () {
        btns = gameObject.GetComponentsInChildren<Button>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Same binding as OnClickKey, but with no player check and no call to the device.
    /// </summary>
    public void SetKey(int id)
    {
        // Nothing happens when no board input is pending (index -1) or the id has no button.
        if (GData.currSetPcbIndex == -1 || id >= btns.Length)
            return;

        if (btns[id].GetComponent<Image>().color.a < 1f)
        {
            btns[id].GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            Text[] txts = btns[id].GetComponentsInChildren<Text>();
            if (txts !=null )
            {
                foreach(Text txt in txts)
                {
                    txt.color = new Color32(0, 0, 0, 255);
                }
            }

            ButtonPcbIndex pcbIndex = GData.currPcbButton.GetComponent<ButtonPcbIndex>();
            pcbIndex.SetKeyValue(id);
            // Ids 24 to 47 flag the pending input with SetButton(2, 1); every other id uses
            // SetButton(2, 0).
            if (23 < id && id < 48)
                pcbIndex.SetButton(2, 1); 
            else
                pcbIndex.SetButton(2, 0);
            // Ids 0 to 47 index the DINPUT tables as device type 3; higher ids are mouse entries
            // offset by 48, so id 50 reads MOUSE_VALUES[2] as device type 1.
            if (id  <= 47)
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.DINPUT_VALUES[id];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 3;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.DINPUT_FUNC_TYPE[id];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
            }
            else
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.MOUSE_VALUES[id - 48];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 1;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.MOUSE_FUNC_TYPE[id - 48];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
            }
            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
    }
    public void OnClickKey (int id)
    {
        if (GData.currSetPcbIndex == -1 || id >= btns.Length)
            return;

        // Player 0 may take only ids below 24 or from 48 up, and player 1 only ids from 24 up; any
        // other click is ignored.
        if (GData.currPlayer == 0 && 23<id && id<48)
            return;

        if (GData.currPlayer == 1 && id <24)
            return;

       

        if (btns[id].GetComponent<Image>().color.a < 1f)
        {
            btns[id].GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            Text[] txts = btns[id].GetComponentsInChildren<Text>();
            if (txts != null)
            {
                foreach (Text txt in txts)
                {
                    txt.color = new Color32(0, 0, 0, 255);
                }
            }
            ButtonPcbIndex pcbIndex = GData.currPcbButton.GetComponent<ButtonPcbIndex>();
            pcbIndex.SetKeyValue(id);
            if (23 < id && id < 48)
                pcbIndex.SetButton(2, 1);
            else
                pcbIndex.SetButton(2, 0);
            if (id <= 47)
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.DINPUT_VALUES[id];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 3;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.DINPUT_FUNC_TYPE[id];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
                // The fifth argument packs player and input as player * 16 + index + 1, so player
                // 1 with input 3 gives 20.
                GApi.Instance.OnSetKeyFunction(3, GData.DINPUT_FUNC_TYPE[id], GData.DINPUT_VALUES[id], 0, (byte)(GData.currPlayer * GData.PCB_INDEX_NUM + GData.currSetPcbIndex + 1), 0);
            }
            else
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.MOUSE_VALUES[id - 48];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 1;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.MOUSE_FUNC_TYPE[id - 48];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
                GApi.Instance.OnSetKeyFunction(1, GData.MOUSE_FUNC_TYPE[id - 48], GData.MOUSE_VALUES[id - 48], 0,(byte)(GData.currPlayer*GData.PCB_INDEX_NUM+GData.currSetPcbIndex +1), 0);
            }
            // Clearing the pending index and button ends the assignment, so later clicks are
            // ignored until another board input is chosen.
            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
    }

    public void OnUnbindKey(int id)
    {
        // Making the button and its texts fully transparent marks it free again;
        // GData.pcbIndexData is left unchanged.
        btns[id].GetComponent<Image>().color = new Color32(255, 255, 255, 0);
        Text[] txts = btns[id].GetComponentsInChildren<Text>();
        if (txts != null)
        {
            foreach (Text txt in txts)
            {
                txt.color = new Color32(255, 255, 255, 0);
            }
        }
    }

    public void ResetAll()
    {
        for (int i = 0;i<btns.Length;i++)
        {
            OnUnbindKey(i);
        }
    }
}
