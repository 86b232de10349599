// Stand-in for the TextMesh Pro plug-in: TMP_Text and TextMeshProUGUI (src/ only imports the namespace).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string textField = "";

        public virtual string text
        {
            get { return textField; }
            // Setting text here only stores the string, unlike TextMesh Pro, which also rebuilds
            // the text's mesh.
            set { textField = value ?? ""; }
        }

        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
