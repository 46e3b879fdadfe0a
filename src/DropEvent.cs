/*
 * Logs a dropdown's value when it is selected and differs from the last logged value, which starts
 * at 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DropEvent:MonoBehaviour, ISelectHandler
{
    public Dropdown drop;
    int lastIndex;

    public void OnSelect(BaseEventData eventData)
    {
        Debug.Log(123);
        if ( drop.value== lastIndex)
        {
            return;
        }
        Debug.Log("OnSelect=" + drop.value);
        lastIndex = drop.value;
    }
}
