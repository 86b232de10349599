using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// An interface for handling padding of stimuli.  This is useful with variable length stimulus sources, such as
    /// speech.  As the padding may be applied after the Stimuli RMS has been calculated, an enumeration lets us know how
    /// we want to handle a recalculation of RMS.
    /// </summary>
    [PropertyGroupTitle("Padding Strategy")]
    public interface IPaddingStrategy : IPropertyGroup
    {
        /// <summary>
        /// rmsBehavior says whether RMS is recalculated, since padding may be applied after RMS was
        /// computed.
        /// </summary>
        IBGCStream ApplyPadding(IBGCStream inputStream, TransformRMSBehavior rmsBehavior);
    }
}
