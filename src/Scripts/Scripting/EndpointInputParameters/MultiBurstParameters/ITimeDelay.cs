using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Some experiments may require a constant time delay at the time of temporal chord synchrony.
    /// A positive stipulation of this parameter means that the first burst will be delayed, whereas a negative stipulation
    /// will mean that the second (and all successive) burst(s) will be delayed.
    /// </summary>
    [PropertyGroupTitle("Time Delay")]
    public interface ITimeDelay : IPropertyGroup
    {
        /// <summary>
        /// The sign picks which burst is delayed: a positive value delays the first burst, a
        /// negative value delays every later one.
        /// </summary>
        double GetTimeDelay();
    }
}
