/*
 * Lists the eight synthesized stimulus kinds; MAX follows them and equals 8.
 */
using LightJson;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;


namespace Stimuli
{
    public enum StimulusType
    {
        SpectroTemporalModulation,
        MultiBurst,
        FrequencyModulation,
        SingleClick,
        SequentialClick,
        SpatialRelease,
        Glide,
        GapDetection,
        MAX
    }
}
