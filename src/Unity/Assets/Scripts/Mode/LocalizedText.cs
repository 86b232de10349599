/*
 * Wraps a Text so it can be given new text or hidden when the text is blank, and restored later to
 * the text captured the first time Awake ran.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
class LocalizedText : MonoBehaviour 
{
    public string OriginalText { get; private set; } = "";
    Text text;

    /// <summary>
    /// Gets the current text shown to the player.
    /// </summary>
    public string CurrentText { get { return text.text; } }


    void Awake()
    {
        // Guarded on text so it runs once, whether Unity calls it first or SetText or ResetText
        // does. OriginalText is therefore captured only once.
        if (text == null)
        {
            text = GetComponentInChildren<Text>();
            OriginalText = text.text;
        }
    }

    public void SetText( string newTextValue )
    {
        Awake();

        // Null, empty or whitespace text hides the Text, and the previous string stays on it.
        if (string.IsNullOrWhiteSpace( newTextValue ))
        {
            text.gameObject.SetActive( false );
            return;
        }

        text.text = newTextValue;
        text.gameObject.SetActive( true );
    }

    public void ResetText()
    {
        Awake();

        text.text = OriginalText;
        text.gameObject.SetActive( true );
    }
}
