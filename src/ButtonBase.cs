/*
 * Makes a button's image start in its Button component's normal colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonBase : MonoBehaviour
{
    
    void Awake()
    {
        GetComponent<Image>().color = GetComponent<Button>().colors.normalColor;
    }

    void Update()
    {
    }
}
