/*
 * Defines click duration settings: a choice of channel for following clicks, and a property group
 * that returns a duration for target or non-target and a maximum duration.
 */
using LightJson;

using RALNOFEN.Utility;
using RALNOFEN.Study;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli.Clicks
{
    public enum FollowingChannelBehavior
    {
        Same,
        Opposite,
        Both,
        
        MAX
    }

    [PropertyGroupTitle("Click Duration", "ClickDuration")]
    public interface IClickDuration : IPropertyGroup
    {
        double GetDuration(bool target);
        double GetMaxDuration();
    }
}
