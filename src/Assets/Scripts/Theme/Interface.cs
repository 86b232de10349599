/*
 * Holds the shared colors for internal UI elements, such as text, buttons, property-group
 * dropdowns, inputs and info text. Each role has a background and text pair. The special button,
 * controlled dropdown and input list all use the same RGB (25, 0, 72), so a change to one of them
 * leaves the other two unchanged unless they are edited as well.
 */
using UnityEngine;

namespace Theme
{
    public static class Interface
    {
        public static readonly Color InternalTextNormal = Color.black;
        public static readonly Color InternalTextHighlight = Color.green;

        public static readonly Color InternalButtonNormalBG = Color.white;
        public static readonly Color InternalButtonNormalText = Color.black;

        public static readonly Color InternalButtonInvertedBG = Color.black;
        public static readonly Color InternalButtonInvertedText = Color.white;

        public static readonly Color InternalButtonSpecialBG = new Color32(25,0,72,255);
        public static readonly Color InternalButtonSpecialText = Color.white;

        public static readonly Color DeleteButtonBG = Color.red;
        public static readonly Color DeleteButtonText = Color.black;

        public static readonly Color PropertyGroupDropdownNormalBG = Color.white;
        public static readonly Color PropertyGroupDropdownNormalText = Color.black;

        public static readonly Color PropertyGroupDropdownControlledBG = new Color32(25, 0, 72, 255);
        public static readonly Color PropertyGroupDropdownControlledText = Color.white;
        
        public static readonly Color InputNormalBG = Color.white;
        public static readonly Color InputNormalText = Color.black;

        public static readonly Color InputKeyBG = Color.black;
        public static readonly Color InputKeyText = Color.white;

        public static readonly Color InputListBG = new Color32(25, 0, 72, 255);
        public static readonly Color InputListText = Color.white;

        /// <summary>
        /// A near-black grey, not pure black, unlike InternalTextNormal.
        /// </summary>
        public static readonly Color InfoTextNormal = new Color32(16, 16, 16, 255);
    }
}
