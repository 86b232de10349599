using LightJson;

using RALNOFEN.Scripting;
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// The direction of the swipe of the target prompt.
    /// </summary>
    public enum SwipeTargetDirection
    {
        /// <summary>
        /// Right is value 0, so an unset value defaults to Right.
        /// </summary>
        Right,

        Left,

        Up,

        Down,
        
        
        /// <summary>
        /// MAX stays last and equals the number of directions.
        /// </summary>
        MAX
    }

    [PropertyGroupTitle("Target Swipe Direction", "")]
    public interface ISwipeTargetDirection : IPropertyGroup
    {
        SwipeTargetDirection GetTargetSwipeDirection();
    }
}
