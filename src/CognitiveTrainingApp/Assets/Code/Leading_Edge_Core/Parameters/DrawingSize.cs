/*
 * Defines the units in which a drawing size can be given.
 */
namespace RALNOFEN.Drawing
{
    public enum SizeUnit
    {
        Inches,
        Centimeters,
        Pixels,
    }
}
