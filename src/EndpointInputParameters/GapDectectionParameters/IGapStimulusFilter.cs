using RALNOFEN.Parameters;

namespace Stimuli.GapDetection
{
    /// <summary>
    /// Filters change the given sample array in place, since ApplyFilter returns nothing.
    /// </summary>
    [PropertyGroupTitle("Stimulus Filter")]
    public interface IGapStimulusFilter : IPropertyGroup
    {
        /// <summary>
        /// Applies any filters to the inputted stimulus.
        /// </summary>
        /// <param name="samples">The gap detection stimulus samples</param>
        void ApplyFilter(float[] samples);
    }
}
