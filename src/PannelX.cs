/*
 * Gamepad panel whose buttons bind the XBOX_VALUES and XBOX_FUNC_TYPE entries, indexed directly by
 * button id, to the board input awaiting assignment as device type 6. An image alpha below 1 marks
 * a free button, and binding makes it opaque, updates the pending ButtonPcbIndex and clears the
 * pending selection. OnClickKey also sends the binding to the device, while SetKey only records
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PannelX : MonoBehaviour {

    private Button[] btns;
    // Use this for initialization
    void Start () {
        btns = gameObject.GetComponentsInChildren<Button>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetKey(int id)
    {
        // Nothing happens without a pending board input or for an id past the button count.
        if (GData.currSetPcbIndex == -1 || id >= btns.Length)
            return;

        if (btns[id].GetComponent<Image>().color.a < 1f)
        {
            btns[id].GetComponent<Image>().color = new Color32(255, 255, 255, 255);

            ButtonPcbIndex pcbIndex = GData.currPcbButton.GetComponent<ButtonPcbIndex>();
            pcbIndex.SetKeyValue(id);
            pcbIndex.SetButton(2, 0);
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.XBOX_VALUES[id];
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 6;
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.XBOX_FUNC_TYPE[id];
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
            // SetKey rewrites two table values in the stored data only: 170 becomes -10 and 255
            // becomes 10, and other values are kept. OnClickKey sends and stores the table value
            // as it is.
            if (GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue == 170)
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = -10;
            }
            else if (GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue == 255)
            {
                GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = 10;
            }

            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
    }
    public void OnClickKey(int id)
    {
        if (GData.currSetPcbIndex == -1 || id >= btns.Length)
            return;

        if (btns[id].GetComponent<Image>().color.a < 1f)
        {
            btns[id].GetComponent<Image>().color = new Color32(255, 255, 255, 255);

            ButtonPcbIndex pcbIndex = GData.currPcbButton.GetComponent<ButtonPcbIndex>();
            pcbIndex.SetKeyValue(id);
            pcbIndex.SetButton(2, 0);
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].validValue = GData.XBOX_VALUES[id];
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].devType = 6;
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].funType = GData.XBOX_FUNC_TYPE[id];
            GData.pcbIndexData[GData.currPlayer, GData.currSetPcbIndex].releaseValue = 0;
            // No player filter applies here; the target byte is player * 16 + index + 1, so player
            // 0 with input 5 gives 6.
            GApi.Instance.OnSetKeyFunction(6, GData.XBOX_FUNC_TYPE[id], GData.XBOX_VALUES[id], 0, (byte)(GData.currPlayer * GData.PCB_INDEX_NUM + GData.currSetPcbIndex + 1), 0);
            
            GData.currSetPcbIndex = -1;
            GData.currPcbButton = null;
        }
    }

    public void OnUnbindKey(int id)
    {
        // Only the image alpha is cleared so the button can be bound again; the stored data is
        // kept.
        btns[id].GetComponent<Image>().color = new Color32(255, 255, 255, 0);
    }

    public void ResetAll()
    {
        for (int i = 0; i < btns.Length; i++)
        {
            OnUnbindKey(i);
        }
    }
}
