using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Defines the absolute amplitude of the softer ear.
    /// </summary>
    [PropertyGroupTitle("Softer Ear Level")]
    public interface ISofterEarLevel : IPropertyGroup
    {
        /// <summary>
        /// Derived from targetLevel, unlike the louder ear's absolute level.
        /// </summary>
        double GetLevel(double targetLevel);
    }
}
