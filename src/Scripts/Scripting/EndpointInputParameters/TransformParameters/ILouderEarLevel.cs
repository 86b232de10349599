using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Defines the absolute amplitude of the louder ear.
    /// </summary>
    [PropertyGroupTitle("Louder Ear Level")]
    public interface ILouderEarLevel : IPropertyGroup
    {
        /// <summary>
        /// An absolute level, whereas the softer ear's level is derived from a target level.
        /// </summary>
        double GetLevel();
    }
}
