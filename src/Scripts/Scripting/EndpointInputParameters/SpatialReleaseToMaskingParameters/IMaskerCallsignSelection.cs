using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Specifies how to generate a contrasting Callsign for masker tracks.
    /// </summary>
    [PropertyGroupTitle("Callsign Selection")]
    public interface IMaskerCallsignSelection : IPropertyGroup
    {
        /// <summary>
        /// Receives both tracks so the chosen callsign can contrast with the target's.
        /// </summary>
        Callsign GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);
        Callsign GetCallsign();
    }
}
