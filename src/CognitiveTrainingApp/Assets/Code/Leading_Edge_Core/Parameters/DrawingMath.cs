/*
 * Converts a size given in inches or centimeters to a whole number of pixels, using either an
 * override DPI or the screen's DPI.
 */
using UnityEngine;

namespace RALNOFEN.Drawing
{
    public static class DrawingMath
    {
        public const float centimeterToInch = 0.39370078f;

        #region Unit Conversion

        /// <summary>
        /// Converts a size value to pixels using the current display dpi.
        /// </summary>
        public static int ConvertToPixels(SizeUnit unit, float size, float overrideDPI = 0.0f)
        {
            // An override of zero or less falls back to Screen.dpi.
            var dpiInUse = (overrideDPI > 0.0f) ? overrideDPI : Screen.dpi;

            var pixels = size;

            // Any other unit leaves size unchanged, so the value is treated as pixels already. Two
            // centimeters at 160 dpi gives 2 × 160 × 0.3937 ≈ 125.98.
            switch (unit)
            {
                case SizeUnit.Inches: pixels *= dpiInUse; break;
                case SizeUnit.Centimeters: pixels *= dpiInUse * centimeterToInch; break;
            }

            // The result is rounded, so the example above gives 126. It is clamped to at least 1,
            // so a zero or negative size, or a reported dpi of 0, gives 1.
            return Mathf.RoundToInt(Mathf.Max(pixels, 1.0f));
        }

        #endregion
    }
}
