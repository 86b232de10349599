/*
 * Base class for sounds built from a stimulus description. BuildStream first checks whether the
 * stimulus applies to the requested interval. It then takes the raw stream from the subclass's
 * BuildBuffer and runs the stimulus's transforms on it. The deferred-feature members pass straight
 * through to the stimulus.
 */
using System;
using System.Threading;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using Stimuli;
using UnityEngine;

public abstract class SoundBase
{
    protected readonly StimulusBase stimBase;

    /// <summary>
    /// Each thread gets its own System.Random, seeded from CustomRandom, because one System.Random
    /// instance is not safe to share across threads.
    /// </summary>
    protected ThreadLocal<System.Random> _randomizer = new ThreadLocal<System.Random>(() => new System.Random(CustomRandom.Next()));
    protected System.Random Randomizer { get { return _randomizer.Value; } }

    public SoundBase(StimulusBase stimBase)
    {
        this.stimBase = stimBase;
    }

    public IBGCStream BuildStream(bool target = true, int index = 0)
    {
        // Returns null when the stimulus is not applied to the standard interval (target false) or
        // to the target interval (target true).
        if (!ShouldRender(target))
            return null;

        return stimBase.TransformCollection.ApplyTransforms(BuildBuffer(target, index), target);
    }

    protected abstract IBGCStream BuildBuffer(bool target, int index);

    private bool ShouldRender(bool target)
    {
        if (!target)
            return stimBase.ApplyToStandardInterval;

        return stimBase.ApplyToTargetInterval;
    }

    public bool UtilizesDeferredFeature()
    {
        return stimBase.UtilizesDeferredFeature();
    }

    public void UpdateDeferredDuration(double duration)
    {
        stimBase.UpdateDeferredDuration(duration);
    }

    /// <summary>
    /// Optional hook that subclasses can override to prepare before building; the base version does
    /// nothing.
    /// </summary>
    public virtual void PrepareForBuilding()
    {

    }
}
