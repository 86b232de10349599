/*
 * Tags a track as Target or Masker; there is no MAX sentinel.
 */
namespace Stimuli.SpatialRelease
{
    public enum Classification
    {
        Target,
        Masker
    }
}
