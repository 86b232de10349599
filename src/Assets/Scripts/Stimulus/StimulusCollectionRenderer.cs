/*
 * Builds a fixed number of audio stimulus slots from a StimulusCollection and draws plots of the
 * finished streams into Unity textures. The constructor turns each stimulus into a SoundBase and
 * fills every slot with a null stream, a false target flag and a false ready flag. BuildSet
 * prepares the bases and moves the collection to its Control phase, then calls RebuildSubset.
 * RebuildSubset clears the ready flags for a range of slots, records their target flags and builds
 * each slot on the thread pool or on the calling thread. Every build goes through BuildBuffer,
 * which sums the streams, applies transforms and stores the result; it then sets the slot's ready
 * flag even when the build threw, in which case the exception is queued. Clip access and the plot
 * methods check these flags before they read a slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RALNOFEN.Audio;
using RALNOFEN.Audio.AnalyticStreams;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Visualization;
using RALNOFEN.Mathematics;
using RALNOFEN.Settings;
using RALNOFEN.Utility;

using Stimuli;

using UnityEngine;

using AudioChannel = RALNOFEN.Audio.AudioChannel;
using GenerationPhase = RALNOFEN.Parameters.GenerationPhase;
using PlotType = RALNOFEN.Parameters.PlotType;
using Random = System.Random;
using StimuliSpatialRelease = Stimuli.SpatialRelease;
using StimulusCollection = Stimuli.StimulusCollection;

public partial class StimulusCollectionRenderer
{
    /// <summary>
    /// Supplies the stimuli, the transform chain, the phase hooks and the randomizers used while
    /// building.
    /// </summary>
    private readonly StimulusCollection stimulusCollection;

    public string errorReport;

    /// <summary>
    /// Holds one SoundBase per stimulus, in the collection's order; it is built once in the
    /// constructor and shared by every build thread.
    /// </summary>
    private readonly List<SoundBase> soundBases;
    /// <summary>
    /// The next three lists run in parallel by slot index and always hold maxStimuli entries; a
    /// slot's stream is replaced only when BuildBuffer reaches its final step.
    /// </summary>
    private readonly List<IBGCStream> stimuli;
    private readonly List<bool> stimReady;
    private readonly List<bool> stimIsTarget;

    // thread safety items
    public readonly Queue<Exception> cachedExceptions = new();
    /// <summary>
    /// Guards writes to stimReady, which both RebuildSubset and the build threads change.
    /// </summary>
    private readonly object _stimReadyLock = new();

    /// <summary>
    /// Packs the renderer, target flag and slot into one value, because
    /// ThreadPool.QueueUserWorkItem hands its callback a single state object.
    /// </summary>
    private readonly struct BuilderInfo
    {
        public readonly StimulusCollectionRenderer stimulusCollectionRenderer;
        public readonly bool target;
        public readonly int index;

        public BuilderInfo(StimulusCollectionRenderer stimulusCollectionRenderer, bool target, int index)
        {
            this.stimulusCollectionRenderer = stimulusCollectionRenderer;
            this.target = target;
            this.index = index;
        }
    }

    /// <summary>
    /// Each thread gets its own System.Random, seeded from CustomRandom.Next() on first use,
    /// because build work runs on several pool threads at once.
    /// </summary>
    private readonly ThreadLocal<Random> _randomizer = new(() => new Random(CustomRandom.Next()));

    /// <summary>
    /// The constructor hands the collection a delegate that reads this property, so the Random it
    /// returns belongs to whichever thread calls the delegate.
    /// </summary>
    private Random Randomizer => _randomizer.Value;

    /// <summary>
    /// True when no slot is still pending; it reads the list without taking the lock, and with zero
    /// slots it is true.
    /// </summary>
    public bool AllSoundsReady => !stimReady.Contains(false);

    /// <summary>
    /// The List indexer throws for an index outside 0..maxStimuli-1.
    /// </summary>
    public bool SoundReady(int index) => stimReady[index];
    /// <summary>
    /// Static, so every renderer shares it and each RebuildSubset call overwrites it.
    /// </summary>
    public static bool cachedSafetyLimit = true;

    private bool BuildParallel => true; // this property is here to make building series as opposed to parallel easier, usually because of MVS debugging

    /// <summary>
    /// Keeps ThrowError until the first RebuildSubset call copies the user setting into it.
    /// </summary>
    public static ClippingResponse cachedClippingResponse = ClippingResponse.ThrowError;
    /// <summary>
    /// Order matters here: the sound bases must exist before the randomizers are initialized and
    /// before the OneTime phase starts.
    /// </summary>
    public StimulusCollectionRenderer(StimulusCollection stimulusCollection, int maxStimuli)
    {
        this.stimulusCollection = stimulusCollection;

        stimReady = new List<bool>(maxStimuli);
        stimuli = new List<IBGCStream>(maxStimuli);
        stimIsTarget = new List<bool>(maxStimuli);

        // The lists are filled with placeholders because a capacity alone does not allow writes by
        // index such as stimuli[index] = ...
        for (int i = 0; i < maxStimuli; i++)
        {
            stimuli.Add(null);
            stimIsTarget.Add(false);
            stimReady.Add(false);
        }

        // Each stimulus builds its SoundBase once; the GetXRenderer methods later search this list
        // by runtime type.
        soundBases = stimulusCollection.Stimuli.Select(x => x.ConstructSound()).ToList();
        stimulusCollection.InitializeAllRandomizers(() => Randomizer);
        stimulusCollection.InitiatePhase(GenerationPhase.OneTime);
    }

    /// <summary>
    /// Returns the first sound base of this type and throws when none of the stimuli produced one;
    /// the three getters below follow the same rule for their own types.
    /// </summary>
    public StimuliSpatialRelease.SpatialReleaseRenderer GetSRRenderer()
    {
        StimuliSpatialRelease.SpatialReleaseRenderer spatialReleaseRenderer = soundBases.OfType<StimuliSpatialRelease.SpatialReleaseRenderer>().FirstOrDefault();
        if (spatialReleaseRenderer == null)
            throw new Exception("SpatialReleaseRenderer not found!");
        return spatialReleaseRenderer;
    }

    public StimuliSpatialRelease.SpatialReleasePipesRenderer GetSRPipesRenderer()
    {
        var pipesRenderer = soundBases.OfType<StimuliSpatialRelease.SpatialReleasePipesRenderer>().FirstOrDefault();
        if (pipesRenderer == null)
            throw new Exception("SpatialReleasePipesRenderer not found!");

        return pipesRenderer;
    }

    public Stimuli.DichoticSentences.DichoticSentencesRenderer GetDSIRenderer()
    {
        var renderer = soundBases.OfType<Stimuli.DichoticSentences.DichoticSentencesRenderer>().FirstOrDefault();
        if (renderer == null)
            throw new Exception("DichoticSentencesRenderer not found!");
        return renderer;
    }

    public Stimuli.DigitSequence.DigitSequenceRenderer GetDigitSequenceRenderer()
    {
        Stimuli.DigitSequence.DigitSequenceRenderer digitSequenceRenderer = soundBases.OfType<Stimuli.DigitSequence.DigitSequenceRenderer>().FirstOrDefault();
        if (digitSequenceRenderer == null)
            throw new Exception("DigitSequenceRenderer not found!");
        return digitSequenceRenderer;
    }

    /// <summary>
    /// As an iterator, this runs the readiness check on the first MoveNext and not when it is
    /// called; it then yields every slot in index order.
    /// </summary>
    public virtual IEnumerable<IBGCStream> GetClips()
    {
        if (!AllSoundsReady)
            throw new Exception("Sounds not ready!");

        for (int i = 0; i < stimuli.Count; i++)
        {
            yield return stimuli[i];
        }
    }
    /// <summary>
    /// Throws for a slot that is still building; a slot whose build failed still counts as ready.
    /// </summary>
    public virtual IBGCStream GetClip(int index)
    {
        if (!SoundReady(index))
            throw new Exception($"Sound {index} not ready!");
        return stimuli[index];
    }

    /// <summary>
    /// Enumerates isTarget twice (Count, then foreach), so it must give the same sequence both
    /// times. Example: {true, false, false} with startingIndex 2 clears slots 2 to 4, sets
    /// stimIsTarget[2]=true and [3]=[4]=false, then queues three builds. A range past maxStimuli
    /// throws.
    /// </summary>
    public void RebuildSubset(IEnumerable<bool> isTarget, int startingIndex)
    {
        int subsetCount = isTarget.Count();

        // The flags are cleared under the same lock the builders use to set them, and before any
        // work is queued, so no slot can read as ready from an earlier build.
        lock (_stimReadyLock)
        {
            for (int i = 0; i < subsetCount; i++)
            {
                stimReady[startingIndex + i] = false;
            }
        }

        int counter = startingIndex;
        // The target flags are written before any work item is queued, so every builder reads the
        // new flag for its slot.
        foreach (var target in isTarget)
        {
            stimIsTarget[counter++] = target;
        }

        // cache these values to avoid hitting the main thread for data that is still very value sensitive
        cachedSafetyLimit = SettingsMenu.SatefyLimit;
        // This read happens here, on the caller's thread, so pool threads never touch the settings
        // API.
        cachedClippingResponse = (ClippingResponse)BaseSettingsMenu.GetSettingInt("ClippingResponse");

        if (BuildParallel)
        {
            // The renderer is registered with the exception monitor before its work is queued, so
            // exceptions from the new builds have somewhere to be picked up.
            SoundExceptionMonitor.QueueSoundForMonitoring(this);

            for (int i = startingIndex; i < startingIndex + subsetCount; i++)
            {
                // Each slot is its own work item, so slots can finish in any order; callers poll
                // SoundReady or AllSoundsReady.
                ThreadPool.QueueUserWorkItem(BuildStimulus, new BuilderInfo(this, stimIsTarget[i], i));
            }
        }
        else
        {
            // The series path builds each slot in turn on the calling thread and returns only when
            // all are done.
            for (int i = startingIndex; i < startingIndex + subsetCount; i++)
            {
                SeriesBuildMethod(stimIsTarget[i], i);
            }
        }
    }

    /// <summary>
    /// Rebuilds a single slot by passing a one-element subset.
    /// </summary>
    public void RebuildStimulus(bool target, int index) => RebuildSubset(new[] { target }, index);

    /// <summary>
    /// Resets every sound base and starts the Control phase, then rebuilds from slot 0. Only as
    /// many slots as isTarget yields are rebuilt; any later slots keep their earlier stream and
    /// flags.
    /// </summary>
    public void BuildSet(IEnumerable<bool> isTarget)
    {
        foreach (var soundBase in soundBases)
        {
            soundBase.PrepareForBuilding();
        }
        stimulusCollection.InitiatePhase(GenerationPhase.Control);
        RebuildSubset(isTarget, 0);
    }

    /// <summary>
    /// Thread-pool callback that unboxes the state and runs the parallel build on that thread.
    /// </summary>
    private static void BuildStimulus(object stateInfo)
    {
        BuilderInfo info = (BuilderInfo)stateInfo;
        info.stimulusCollectionRenderer.ParallelBuildMethod(info.target, info.index);
    }

    /// <summary>
    /// Used from a single thread, so the exception queue is written without a lock here.
    /// </summary>
    public void SeriesBuildMethod(bool target, int index)
    {
        try
        {
            BuildBuffer(target, index);
        }
        catch (Exception e)
        {
            // Failures do not propagate; they wait in cachedExceptions for whoever drains the
            // queue.
            cachedExceptions.Enqueue(e);
        }
        lock (_stimReadyLock)
        {
            stimReady[index] = true;
        }
    }
    /// <summary>
    /// Several pool threads may fail at once, so the queue is locked before each enqueue.
    /// </summary>
    public void ParallelBuildMethod(bool target, int index)
    {
        try
        {
            BuildBuffer(target, index);
        }
        catch (Exception e)
        {
            lock (cachedExceptions)
            {
                cachedExceptions.Enqueue(e);
            }
        }
        // This runs whether or not the build threw, so a failed slot still reads as ready and
        // keeps whatever stream it held before.
        lock (_stimReadyLock)
        {
            stimReady[index] = true;
        }
    }

    /// <summary>
    /// Builds one slot: the non-deferred bases are summed first, then the deferred ones, sized to
    /// that sum, are added; the transforms and the clipping monitor run next, and the cached result
    /// is stored as stereo.
    /// </summary>
    private void BuildBuffer(bool target, int index)
    {
        // Each build moves the collection into its PerSample phase before any stream is made.
        stimulusCollection.InitiatePhase(GenerationPhase.PerSample);

        // any sound base that plans on using shared resources has to be processed last, since these are deferred to account for the combination of all streams
        IEnumerable<SoundBase> deferredBases = soundBases.Where(x => x.UtilizesDeferredFeature());
        // Both queries are lazy; deferredBases is evaluated again at Count() and again at foreach,
        // and immediateStreams runs only when StreamAdder enumerates it. Null streams are dropped.
        var immediateStreams = soundBases.Where(x => !x.UtilizesDeferredFeature()).Select(x => x.BuildStream(target, index)).Where(x => x != null);
        StreamAdder streamAdder = new(immediateStreams);

        // build all deferred sound bases
        if (deferredBases.Count() != 0)
        {
            // Deferred bases need the length of the already combined immediate streams, so they
            // must be built after the adder holds them.
            double streamDuration = streamAdder.Duration();
            foreach (var soundBase in deferredBases)
            {
                IBGCStream deferredStream;
                // A deferred base is shared by all build threads, so setting its duration and
                // building it happen under one lock; without it, another slot could change the
                // duration between the two calls.
                lock (soundBase)
                {
                    soundBase.UpdateDeferredDuration(streamDuration);
                    deferredStream = soundBase.BuildStream(target, index);
                }
                if (deferredStream != null)
                    streamAdder.AddStream(deferredStream);
            }
        }

        // Transforms see the summed stream and the slot's target flag; Cache() is applied after
        // the clipping monitor, so the stored stream is a cached copy.
        IBGCStream outputStream = stimulusCollection.TransformCollection
            .ApplyTransforms(streamAdder, target)
            .HandleClippingMonitor()
            .Cache();
        // The slot is assigned only here, after every earlier step has succeeded.
        stimuli[index] = outputStream.SafeStereoUpChannel();
    }

    /// <summary>
    /// Resets the stream before reading it, fits its range, and turns mono into two channels before
    /// writing a WAV. Only IOException is caught and logged; other exceptions reach the caller, and
    /// the slot's readiness is not checked.
    /// </summary>
    public void Save(int index, string filepath)
    {
        try
        {
            stimuli[index].Reset();
            IBGCStream stream = stimuli[index].SlowRangeFitter();

            if (stream.Channels == 1)
                stream = stream.UpChannel(2);
            WaveEncoding.SaveStream(filepath, stream, true);
        }
        catch (System.IO.IOException e)
        {
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// With no stimuli in the collection, a blank texture comes back for every plot type. The two
    /// spectrogram cases pass identical arguments except the last one, -40 versus -300.
    /// </summary>
    public PlotData GenerateGraphic(int index, PlotType plotType, AudioChannel channel)
    {
        if (stimulusCollection.Stimuli.Count == 0)
            return GenerateEmptyGraphic();
        switch (plotType)
        {
        case PlotType.NarrowSpectrogram:
            return GetSpectrogram(200, 16000, false, index, channel, -40);

        case PlotType.WideSpectrogram:
            return GetSpectrogram(200, 16000, false, index, channel, -300);

        case PlotType.LinePlot:
            return GetLinePlot(index, channel);

        case PlotType.Envelope:
            return RenderEnvelope(index, channel);

        case PlotType.PSD:
            return GetPowerSpectralDensity(false, index, channel);

        default:
            Debug.LogError($"Unexpected PlotType: {plotType}");
            return GenerateEmptyGraphic();
        }
    }
    /// <summary>
    /// Returns a 10 by 10 all-white texture that stands in for a plot when there is nothing to
    /// draw.
    /// </summary>
    private EmptyPlotData GenerateEmptyGraphic()
    {
        EmptyPlotData tex = new();
        tex.plot = new(10, 10); //make a dummy
        tex.plot.wrapMode = TextureWrapMode.Clamp;
        //bootstrap a white gap
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                tex.plot.SetPixel(i, j, Color.white);
            }
        }
        return tex;
    }

    /// <summary>
    /// Fills one texture column per time frame and freqPixels rows, with each row's frequency
    /// either linear or geometric between the bounds. Example: bounds 200 and 16000 at proportion
    /// 0.5 give 8100 Hz when linear and sqrt(200*16000)≈1789 Hz when logarithmic. The colour is
    /// JetMapLimit over minAmplitude..0.
    /// </summary>
    private static void FillSpectrogram(SpectralDecomp decomp, Texture2D tex, bool linear, double freqLB, double freqUB, double minAmplitude, int xOffset, int freqPixels)
    {
        for (int i = 0; i < decomp.spectralValues.GetLength(0); i++)
        {
            for (int j = 0; j < freqPixels; j++)
            {
                double proportion = j / (double)(freqPixels - 1);
                double freq;
                if (linear)
                {
                    freq = GeneralMath.Lerp(freqLB, freqUB, proportion);
                }
                else
                {
                    freq = Math.Pow(freqUB, proportion) * Math.Pow(freqLB, 1 - proportion);
                }
                tex.SetPixel(i + xOffset, j, decomp.Linterp(i, freq).JetMapLimit(minAmplitude, 0));
            }
        }
    }

    /// <summary>
    /// Draws an 800 by 800 power spectral density plot of one or both channels, with log or linear
    /// frequency on x and level on y, where the top edge is 0.
    /// </summary>
    private PlotData GetPowerSpectralDensity(bool linear, int index, AudioChannel channel)
    {
        if (!SoundReady(index))
        {
            Debug.LogError($"Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        double[] spectralValues1 = null, spectralValues2 = null;

        double minValue;
        int freqSampleCount;
        switch (channel)
        {
        case AudioChannel.Left:
            // Decompose returns the spectral values and a reference value; a single-channel plot
            // uses only the values.
            spectralValues1 = PowerSpectralDensity.Decompose(stimuli[index], 12, 0).Item1;
            minValue = spectralValues1.Min();
            freqSampleCount = spectralValues1.Length;
            break;
        case AudioChannel.Right:
            spectralValues2 = PowerSpectralDensity.Decompose(stimuli[index], 12, 1).Item1;
            minValue = spectralValues2.Min();
            freqSampleCount = spectralValues2.Length;
            break;
        case AudioChannel.Both:
            double ref1, ref2;
            (spectralValues1, ref1) = PowerSpectralDensity.Decompose(stimuli[index], 12, 0);
            (spectralValues2, ref2) = PowerSpectralDensity.Decompose(stimuli[index], 12, 1);
            // The two channels are put on a common reference by lowering the channel with the
            // smaller reference by the difference. Example: ref1 -3 and ref2 -7 give delta 4, so
            // each right-channel value drops by 4.
            if (ref1 > ref2)
            {
                double delta = ref1 - ref2;
                for (int i = 0; i < spectralValues2.Length; i++)
                {
                    spectralValues2[i] -= delta;
                }
            }
            else if (ref1 < ref2)
            {
                double delta = ref2 - ref1;
                for (int i = 0; i < spectralValues1.Length; i++)
                {
                    spectralValues1[i] -= delta;
                }
            }
            // The left channel's bin count is used for the frequency mapping of both lines.
            minValue = Math.Min(spectralValues1.Min(), spectralValues2.Min());
            freqSampleCount = spectralValues1.Length;
            break;
        default:
            throw new ArgumentException($"Unexpected Channel: {channel}");
        }

        double freqUB = stimuli[index].SamplingRate / 2;
        // The lower frequency bound is the Nyquist frequency divided by the bin count, rounded
        // down. Example: 22050 over 2048 bins gives floor(10.77) = 10.
        double freqLB = Math.Floor(freqUB / freqSampleCount);

        const int PIXELS = 800;
        Texture2D tex = new(PIXELS, PIXELS)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        // minValue is rounded down to a multiple of 10, e.g. -43 becomes -50.
        minValue = 10 * Math.Floor(minValue / 10);

        //axes are magnitude and frequency
        Func<double, int> YScale = (value) => (int)Math.Floor(PIXELS * ((value - minValue) / -minValue)); //this is shared by both linear and log plots
        Func<double, int> XScale;
        if (linear)
        {
            XScale = (value) => (int)Math.Floor(PIXELS * ((value - freqLB) / (freqUB - freqLB)));
        }
        else
        {
            // Maps freqLB to column 0 and freqUB to column PIXELS on a log scale.
            XScale = (value) => (int)Math.Floor(PIXELS * (Math.Log(value / freqLB) / Math.Log(freqUB / freqLB)));
        }

        // Gives a bin's frequency, treating the spectrum as half of a complex spectrum of
        // 2*freqSampleCount points.
        Func<int, double> getFreq = (int sample) => FrequencyDomain.GetComplexSampleFrequency(2 * freqSampleCount, sample);

        //scoring grid
        //white plane
        for (int i = 0; i < PIXELS; i++)
        {
            for (int j = 0; j < PIXELS; j++)
            {
                tex.SetPixel(i, j, Color.white);
            }
        }
        //y axis
        for (double i = -20; i > minValue; i -= 20)
        {
            // Horizontal grid rows every 20 below zero, down to minValue; the loop stops at the
            // first row that falls outside the texture.
            int j = YScale(i);
            if (j < 0 || j >= PIXELS)
                break;
            for (int k = 0; k < PIXELS; k++)
            {
                tex.SetPixel(k, j, Color.black);
            }
        }
        //0 line
        int lineScoreValue = YScale(0);
        // The bounds check keeps this row inside 0..PIXELS-1 and skips it otherwise.
        if (lineScoreValue >= 0 && lineScoreValue < PIXELS)
        {
            for (int k = 0; k < PIXELS; k++)
            {
                tex.SetPixel(k, lineScoreValue, Color.black);
            }
        }
        //x axis
        //first column, first solid bar
        if (linear)
        {
            // Vertical grid columns at each power of ten from the first one at or above freqLB up
            // to freqUB. Example: freqLB 10 and freqUB 22050 give 10, 100, 1000 and 10000. Both
            // branches differ only through XScale.
            for (
                double i = Math.Pow(10, Math.Ceiling(Math.Log10(freqLB)));
                i <= freqUB;
                i *= 10)
            {
                //then move from here up
                int j = XScale(i);
                if (j < 0 || j > PIXELS)
                    break;
                for (int k = 0; k < PIXELS; k++)
                {
                    tex.SetPixel(j, k, Color.black);
                }
            }
        }
        else
        {
            for (
                double i = Math.Pow(10, Math.Ceiling(Math.Log10(freqLB)));
                i <= freqUB;
                i *= 10)
            {
                //then move from here up
                int j = XScale(i);
                if (j < 0 || j > PIXELS)
                    break;

                for (int k = 0; k < PIXELS; k++)
                {
                    tex.SetPixel(j, k, Color.black);
                }
            }
        }

        // draw lines
        if (spectralValues2 != null)
        {
            // The right channel is drawn in red, linking bins 1 through Length-2; bin 0 is never
            // plotted.
            int x;
            int y;
            x = XScale(getFreq(1));
            y = YScale(spectralValues2[1]);
            for (int i = 2; i < spectralValues2.Length - 1; i++)
            {
                int xLast = x;
                x = XScale(getFreq(i));
                int yLast = y;
                y = YScale(spectralValues2[i]);
                PlotUtility.DrawLine(xLast, yLast, x, y, tex, Color.red);
            }
        }

        // The left channel is drawn second, in blue, so where the two lines overlap blue shows.
        if (spectralValues1 != null)
        {
            int x;
            int y;
            x = XScale(getFreq(1));
            y = YScale(spectralValues1[1]);
            for (int i = 2; i < spectralValues1.Length - 1; i++)
            {
                int xLast = x;
                x = XScale(getFreq(i));
                int yLast = y;
                y = YScale(spectralValues1[i]);
                PlotUtility.DrawLine(xLast, yLast, x, y, tex, Color.blue);
            }
        }

        // Apply uploads the SetPixel changes; without it the texture would not show them.
        tex.Apply();
        PlotData output = new SimplePlotData();
        output.plot = tex;
        // The bounds tell the caller which frequency and level range the texture covers.
        output.xBounds = new(
            (float)freqLB,
            (float)freqUB);
        output.yBounds = new(
            (float)minValue,
            0);
        return output;
    }

    /// <summary>
    /// Draws the hard-clipped waveform on an 800 by 800 texture, scaled so the peak absolute sample
    /// reaches the top and bottom edges.
    /// </summary>
    private PlotData GetLinePlot(int index, AudioChannel channel)
    {
        if (!SoundReady(index))
        {
            Debug.LogError($"Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        Texture2D tex = new(800, 800)
        {
            wrapMode = TextureWrapMode.Clamp
        };

        float[] data;
        switch (channel)
        {
        case AudioChannel.Left:
            // A single isolated channel has stride 1; the Both case keeps the interleaved
            // left/right samples and is read with stride 2 below.
            data = stimuli[index].IsolateChannel(0).HardClip().Cache().Samples;
            break;
        case AudioChannel.Right:
            data = stimuli[index].IsolateChannel(1).HardClip().Cache().Samples;
            break;
        case AudioChannel.Both:
            data = stimuli[index].HardClip().Cache().Samples;
            break;
        default:
            throw new ArgumentException($"Unexpected Channel: {channel}");
        }

        float timeMax = (float)stimuli[index].Duration();
        // Finds the peak absolute sample; for {0.2, -0.5, 0.3} it is 0.5, which gives
        // amplitudeMult = 800/1 = 800.
        float maxAbsoluteValue = 0;
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] > maxAbsoluteValue)
            {
                maxAbsoluteValue = data[i];
            }
            else if (-data[i] > maxAbsoluteValue)
            {
                maxAbsoluteValue = -data[i];
            }
        }
        float amplitudeMult = 800 / (2 * maxAbsoluteValue);

        int j, k;

        //base surface
        for (j = 0; j < 800; j++)
        {
            for (k = 0; k < 800; k++)
            {
                tex.SetPixel(j, k, Color.white);
            }
        }

        //primary axis
        j = 400;
        // Row 400, the vertical centre, is the zero-amplitude axis.
        for (int i = 0; i < 800; i++)
        {
            tex.SetPixel(i, j, Color.black);
        }

        //line graphics
        switch (channel)
        {
        case AudioChannel.Left:
            // For Left and Right the samples are already one channel, so both use offset 0 and
            // stride 1; only the colours differ.
            RenderInterwovenData(data, stimuli[index].SamplingRate, 0, 1, amplitudeMult, timeMax, tex, Color.red);
            break;
        case AudioChannel.Right:
            RenderInterwovenData(data, stimuli[index].SamplingRate, 0, 1, amplitudeMult, timeMax, tex, Color.blue);
            break;
        case AudioChannel.Both:
            RenderInterwovenData(data, stimuli[index].SamplingRate, 0, 2, amplitudeMult, timeMax, tex, Color.red);
            RenderInterwovenData(data, stimuli[index].SamplingRate, 1, 2, amplitudeMult, timeMax, tex, Color.blue);
            break;
        default:
            throw new ArgumentException($"Unexpected Channel: {channel}");
        }
        tex.Apply();
        PlotData finPlotData = new SimplePlotData();
        finPlotData.plot = tex;
        finPlotData.xBounds = new(0f, timeMax);
        finPlotData.yBounds = new(-maxAbsoluteValue, maxAbsoluteValue);
        return finPlotData;
    }

    /// <summary>
    /// Reads every stride-th sample starting at sampleOffset and joins each point to the previous
    /// one. x = k*width/(samplingRate*timeMax), so at 44100 Hz over 1 s on 800 pixels, k = 22050
    /// lands at x = 400. y is the centre row plus the scaled sample.
    /// </summary>
    private static void RenderInterwovenData(float[] samples, double samplingRate, int sampleOffset, int stride, float amplitudeFactor, float timeMax, Texture2D tex, Color color)
    {
        int interlacedLength = samples.Length / stride;
        int lastX = 0;
        int x;
        int lastY = tex.height / 2 + (int)Math.Floor((double)(amplitudeFactor * samples[sampleOffset]));
        int y;
        for (int k = 1; k < interlacedLength; k++)
        {
            int xLast = lastX;
            lastX = (int)Math.Floor(k * tex.width / (samplingRate * timeMax));
            x = lastX;
            int yLast = lastY;
            lastY = tex.height / 2 + (int)Math.Floor((double)(amplitudeFactor * samples[stride * k + sampleOffset]));
            y = lastY;
            PlotUtility.DrawLine(xLast, yLast, x, y, tex, color);
        }
    }

    /// <summary>
    /// Draws each channel's envelope mirrored above and below the centre row, scaled to the peak
    /// envelope of the chosen channel, or to the larger of the two for Both.
    /// </summary>
    private PlotData RenderEnvelope(int index, AudioChannel channel)
    {
        if (!SoundReady(index))
        {
            Debug.LogError($"Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        Texture2D tex = new(800, 800)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        // The stream is split into left and right, and each is converted to an analytic stream and
        // then to its envelope; the two are merged back so the samples come interleaved
        // left/right.
        IBGCStream leftStream = stimuli[index].StreamCache().Split(out IBGCStream rightStream).ToAnalyticStream().ToEnvelopeStream();
        IBGCStream rightAnalyticStream = rightStream.ToAnalyticStream().ToEnvelopeStream();
        float[] samples = new StreamMergeFilter(leftStream, rightAnalyticStream).HardClip().Cache().Samples;

        float timeMax = (float)stimuli[index].Duration();
        float leftMax = 0;
        float rightMax = 0;
        // Tracks the peak absolute value of each channel separately, so a single-channel plot
        // scales to its own peak.
        for (int i = 0; i < samples.Length / 2; i++)
        {
            if (samples[2 * i] > leftMax)
            {
                leftMax = samples[2 * i];
            }
            else
            {
                if (samples[2 * i] < -leftMax)
                    leftMax = -samples[2 * i];
            }
            if (samples[2 * i + 1] > rightMax)
            {
                rightMax = samples[2 * i + 1];
            }
            else
            {
                if (samples[2 * i + 1] < -rightMax)
                    rightMax = -samples[2 * i + 1];
            }
        }
        float graphMax;
        switch (channel)
        {
        case AudioChannel.Left:
            graphMax = leftMax;
            break;
        case AudioChannel.Right:
            graphMax = rightMax;
            break;
        case AudioChannel.Both:
            graphMax = Math.Max(leftMax, rightMax);
            break;
        default:
            throw new ArgumentException($"Unexpected Channel: {channel}");
        }
        // Half the texture height corresponds to graphMax, since each envelope is drawn both up
        // and down from the centre.
        float amplitudeMult = 800 / (2 * graphMax);
        int i2, j, k;

        //base surface
        for (i2 = 0; i2 < 800; i2++)
        {
            for (j = 0; j < 800; j++)
            {
                tex.SetPixel(i2, j, Color.white);
            }
        }

        //primary axis
        i2 = 400;
        // Row 400 is the centre line that the mirrored envelopes reflect around.
        for (int i = 0; i < 800; i++)
        {
            tex.SetPixel(i, i2, Color.black);
        }

        //line graphics
        //lock in x and y values from half the samples
        int interlacedLength = samples.Length / 2;
        // The right envelope is drawn first, in red, and the left second, in blue, so blue covers
        // red where they meet; the x mapping matches RenderInterwovenData.
        if (channel == AudioChannel.Right || channel == AudioChannel.Both)
        {
            int offset = 1;
            int lastX = 0;
            int x;
            int lastY = (int)Math.Floor(amplitudeMult * samples[offset]);
            int y;
            for (k = 1; k < interlacedLength; k++)
            {
                int xLast = lastX;
                lastX = (int)Math.Floor((k * 800) / (stimuli[index].SamplingRate * timeMax));
                x = lastX;
                int yLast = lastY;
                lastY = (int)Math.Floor(amplitudeMult * samples[2 * k + offset]);
                y = lastY;

                //valence is on two lines
                PlotUtility.DrawLine(xLast, i2 + yLast, x, i2 + y, tex, Color.red);
                PlotUtility.DrawLine(xLast, i2 - yLast, x, i2 - y, tex, Color.red);
            }
        }
        if (channel == AudioChannel.Left || channel == AudioChannel.Both)
        {
            int offset = 0;
            int lastX = 0;
            int x;
            int lastY = (int)Math.Floor(amplitudeMult * samples[offset]);
            int y;
            for (k = 1; k < interlacedLength; k++)
            {
                int xLast = lastX;
                lastX = (int)Math.Floor((k * 800) / (stimuli[index].SamplingRate * timeMax));
                x = lastX;
                int yLast = lastY;
                lastY = (int)Math.Floor(amplitudeMult * samples[2 * k + offset]);
                y = lastY;

                //valence is on two lines
                PlotUtility.DrawLine(xLast, i2 + yLast, x, i2 + y, tex, Color.blue);
                PlotUtility.DrawLine(xLast, i2 - yLast, x, i2 - y, tex, Color.blue);
            }
        }
        // Apply uploads the drawn pixels before the texture is returned with time and amplitude
        // bounds.
        tex.Apply();
        PlotData plotTex = new SimplePlotData();
        plotTex.plot = tex;
        plotTex.xBounds = new(0, timeMax);
        plotTex.yBounds = new(-graphMax, graphMax);
        return plotTex;
    }
};
