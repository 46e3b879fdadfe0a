/*
 * Stand-in for Unity's UI and EventSystems: the components the scripts read and write (colours,
 * texts, sprites, a dropdown's value). Nothing is drawn.
 */
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block;
                block.normalColor = new Color32(255, 255, 255, 255);
                block.highlightedColor = new Color32(245, 245, 245, 255);
                block.pressedColor = new Color32(200, 200, 200, 255);
                return block;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors = ColorBlock.defaultColorBlock;
    }

    public class Button : Selectable
    {
    }

    public class Dropdown : Selectable
    {
        /// <summary>
        /// A plain field: assigning it runs no onValueChanged listeners, unlike Unity, where
        /// setting Dropdown.value notifies them.
        /// </summary>
        public int value;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
