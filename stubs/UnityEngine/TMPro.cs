// Stand-in for the Unity engine (written for this project's host, not the real engine):
// the UI text component, kept to its text and size.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
