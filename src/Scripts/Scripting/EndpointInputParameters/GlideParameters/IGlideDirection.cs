using RALNOFEN.Parameters;

namespace Stimuli.Glide
{
    /// <summary>
    /// Interface for glide direction.
    /// Glides may be constructed as ramps either up or down in frequency.
    /// They also projected via the <see cref="IFrequencyChange"/> PropertyGroup as either Positive or Negative.
    /// </summary>
    [PropertyGroupTitle("Glide Direction")]
    public interface IGlideDirection : IPropertyGroup
    {
        /// <summary>
        /// The direction may differ between target and other intervals; MAX is never a valid
        /// direction.
        /// </summary>
        GlideDirection GetGlideDirection(bool target);
    }
}
