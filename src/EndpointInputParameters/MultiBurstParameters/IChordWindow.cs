/*
 * Supplies the windowing function applied to chords and the duration of that window's skirt.
 */
using RALNOFEN.Audio.Windowing;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyGroupTitle("Chord Window")]
    public interface IChordWindow : IPropertyGroup
    {
        Function GetWindowingFunction();
        double GetWindowSkirtDuration();
    }
}
