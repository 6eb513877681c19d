// Stand-in for the Unity engine's UI (not rebuilt), with only the members the project calls.
// Nothing is drawn: the host reads the values.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
        public TouchScreenKeyboardType keyboardType;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Dropdown : MonoBehaviour
    {
        public List<OptionData> options = new List<OptionData>();
        public int value;

        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }
    }
}
