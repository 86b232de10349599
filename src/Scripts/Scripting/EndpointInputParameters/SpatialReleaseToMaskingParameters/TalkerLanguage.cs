/*
 * Supported talker languages; MAX, valued 2, equals their count.
 */
namespace Stimuli.SpatialRelease
{
    public enum TalkerLanguage
    {
        English,
        Spanish,
        MAX
    }
}
