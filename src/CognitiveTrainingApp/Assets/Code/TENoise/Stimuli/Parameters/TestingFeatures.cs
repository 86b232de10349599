/*
 * Property group of testing switches: display parameters, display feedback, and hide the incoming
 * transition.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Testing Features", "")]
    public interface ITestingFeatures : IPropertyGroup
    {
        bool GetDisplayParameters();
        bool GetDisplayFeedback();
        bool GetHideIncomingTransition();
    }
}
