/*
 * Adds an extension that decides, from the cached clipping-response setting in
 * StimulusCollectionRenderer, whether to wrap a stream in ClippingMonitor. Only Ignore returns the
 * stream unwrapped.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using UnityEngine;

namespace Stimuli
{
    public static class SpecializedStreamExtensions
    {
        public static IBGCStream HandleClippingMonitor(this IBGCStream stream)
        {
            switch (StimulusCollectionRenderer.cachedClippingResponse)
            {
                // An unrecognised setting logs an error but still wraps the stream, so the
                // clipping check stays on by default.
                default:
                {
                    Debug.LogError($"Unexpected ClippingResponse: {StimulusCollectionRenderer.cachedClippingResponse}");
                    return new ClippingMonitor(stream);
                }
                case ClippingResponse.ThrowError:
                {
                    return new ClippingMonitor(stream);
                }
                // With Ignore, the original stream is returned, and clipped samples pass through
                // without any check.
                case ClippingResponse.Ignore:
                {
                    return stream;
                }
            }
        }
    }
}
