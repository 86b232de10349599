/*
 * Exposes a windowing function and a window skirt duration through IChordWindow. Both are bound to
 * display fields by DisplayInputField.
 */
using RALNOFEN.Audio.Windowing;
using RALNOFEN.Parameters;

// ReSharper disable once CheckNamespace
namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("", "Default")]
    [EnumDropdownDisplay("WindowingFunction", "Windowing Function", 0, "StandardWindowingChoices")]
    [DoubleFieldDisplay("WindowSkirt", "Window Skirt Duration", 10, 0, 10000, "ms")]
    public class DefaultChordWindow : StimulusPropertyGroup, IChordWindow
    {
        [DisplayInputField("WindowingFunction")]
        public Function WindowingFunction { get; set; }

        [DisplayInputField("WindowSkirt")]
        public double WindowSkirtDuration { get; set; }

        /// <summary>
        /// The skirt is entered in ms and returned in seconds, so 10 ms gives 0.01.
        /// </summary>
        double IChordWindow.GetWindowSkirtDuration() => 0.001 * WindowSkirtDuration;
        Function IChordWindow.GetWindowingFunction() => WindowingFunction;
    }
}
