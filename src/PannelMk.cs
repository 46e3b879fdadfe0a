/*
 * Keyboard and mouse panel that binds one of its buttons to the board input awaiting assignment.
 * Ids up to 100 are keys from KEYBOARD_VALUES with device type 2; higher ids are mouse functions
 * offset by 101 with device type 1. An image alpha below 1 marks a free button, and binding makes
 * it opaque, stores keyId along with the other fields and clears the pending selection. OnClickKey
 * refuses an id for which GData.IsKeyUsed returns true, and it sends the binding to the device;
 * SetKey only records it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PannelMk : MonoBehaviour {

    /// <summary>
    /// Collected in Start in hierarchy order, which fixes the id to table mapping.
    /// </summary>
    private Button[] btnKeyboards;

    public Text txtTips;

    // Use this for initialization
    void Start () {
        btnKeyboards = gameObject.GetComponentsInChildren<Button>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetKey(int id)
    {
        // Nothing happens without a pending board input or for an id with no button.
        if (GData.currSetPcbIndex == -1 || id >= btnKeyboards.Length)
            return;

        if (btnKeyboards[id].GetComponent<Image>().color.a < 1f)
        {
            btnKeyboards[id].GetComponent<Image>().color = new Color32(255, 255, 255, 255);

            ButtonPcbIndex pcbIndex = GData.currPcbButton.GetComponent<ButtonPcbIndex>();
            pcbIndex.SetKeyValue(id);
            pcbIndex.SetButton(2, 0);
            if (id <= 100)
            {
                // Values whose top three bits are all set (0xE0 and above) count as modifiers: the
                // value minus 0xE0, taken modulo the length of KEYBOARD_MOD_VALUES, picks the
                // stored value and funType becomes 1, so 0xE2 picks entry 2 of a table longer than
                // 2.
                if ((GData.KEYBOARD_VALUES[id] & 0xE0) == 0xE0)//modify key
                {
                    int index = (GData.KEYBOARD_VALUES[id] - 0xe0) % GData.KEYBOARD_MOD_VALUES.Length;
                    GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.KEYBOARD_MOD_VALUES[index];
                    GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = 1;
                }
                else   //general key
                {
                    GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.KEYBOARD_VALUES[id];
                    GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = 0;
                }
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 2;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
                // keyId keeps the panel button id for keyboard and mouse bindings alike.
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].keyId = id;
            }
            else
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.MOUSE_VALUES[id - 101];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 1;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.MOUSE_FUNC_TYPE[id - 101];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].keyId = id;
            }
            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
    }
    public void OnClickKey(int id)
    {
        if (GData.currSetPcbIndex == -1 || id >= btnKeyboards.Length)
            return;

        // A used key only sets the tip text and binds nothing; otherwise the tip is cleared before
        // binding.
        if (GData.IsKeyUsed( id))
        {
            txtTips.text = "Tips:Key has been set.";
            return;
        }
        else
            txtTips.text = string.Empty;
        if (btnKeyboards[id].GetComponent<Image>().color.a < 1f)
        {
            btnKeyboards[id].GetComponent<Image>().color = new Color32(255, 255, 255, 255);

            ButtonPcbIndex pcbIndex = GData.currPcbButton.GetComponent<ButtonPcbIndex>();
            pcbIndex.SetKeyValue(id);
            pcbIndex.SetButton(2, 0);
            if (id <= 100)
            {
                // These locals hold the same pair written to the data, so the device receives
                // exactly what was stored.
                int validValue = 0;
                byte funcType = 0;
                if ((GData.KEYBOARD_VALUES[id] & 0xE0) == 0xE0)//modify key
                {
                    int index = (GData.KEYBOARD_VALUES[id] - 0xe0) % GData.KEYBOARD_MOD_VALUES.Length;
                    validValue = GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.KEYBOARD_MOD_VALUES[index];
                    funcType = GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = 1;
                }
                else   //general key
                {
                    validValue = GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.KEYBOARD_VALUES[id];
                    funcType = GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = 0;
                }
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 2;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].keyId = id;
                // Keyboard bindings go out through OnSetKeyFunction with device type 2, as mouse
                // bindings below do; both pack the target as player * 16 + index + 1.
                GApi.Instance.OnSetKeyFunction(2, funcType, validValue, 0, (byte)(GData.currPlayer * GData.PCB_INDEX_NUM+GData.currSetPcbIndex + 1), 0);
            }
            else
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.MOUSE_VALUES[id - 101];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 1;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.MOUSE_FUNC_TYPE[id - 101];
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].keyId = id;

                GApi.Instance.OnSetKeyFunction(1, GData.MOUSE_FUNC_TYPE[id - 101], GData.MOUSE_VALUES[id - 101], 0, (byte)(GData.currPlayer * GData.PCB_INDEX_NUM +GData.currSetPcbIndex + 1), 0);
            }
            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
    }

    public void OnUnbindKey(int id)
    {
        // Only the image alpha is cleared, which makes the button bindable again; the stored
        // binding stays.
        btnKeyboards[id].GetComponent<Image>().color = new Color32(255, 255, 255, 0);
    }

    public void ResetAll()
    {
        for (int i = 0; i < btnKeyboards.Length; i++)
        {
            OnUnbindKey(i);
        }
    }

}
