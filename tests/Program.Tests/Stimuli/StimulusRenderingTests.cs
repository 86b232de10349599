/*
 * Checks that every stimulus type renders a stereo clip with the expected length, level,
 * frequencies and timing. Stimulus builds a fresh assessment holding one stimulus and a
 * collection-level level regulator, and sets fields by their display titles through Set. Render
 * asks that collection's renderer for one interval and waits on the ProgramRun until the worker
 * threads finish. It then splits the interleaved samples into left and right arrays. Each test
 * measures those arrays with the Signal helpers and Calibration. Tests that use module clips write
 * the module files before they render.
 */
using System;
using System.Linq;
using System.Threading;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli;
using Stimuli.Clicks;
using Stimuli.Custom;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.FM;
using Stimuli.GapDetection;
using Stimuli.Glide;
using Stimuli.MultiBurst;
using Stimuli.SpatialRelease;
using Stimuli.STM;
using Stimuli.Synthesized;
using Stimuli.Transforms;
using Xunit;

namespace Program.Tests.Stimuli
{
    public class StimulusRenderingTests
    {
        /// <summary>
        /// Sample rate in Hz used to turn sample counts into seconds: 441 samples is 10 ms, 2205 is
        /// 50 ms and 4410 is 100 ms.
        /// </summary>
        private const double Rate = 44100.0;
        /// <summary>
        /// Level in dB SPL that every regulator built by Stimulus is set to, and that the first
        /// theory expects back from the louder ear.
        /// </summary>
        private const double Level = 65.0;
        /// <summary>
        /// Length in seconds of one module clip as rendered: its ClipDuration plus its padding
        /// samples divided by Rate.
        /// </summary>
        private static readonly double ModuleClip = ModuleFiles.ClipDuration + ModuleFiles.PaddingSamples / Rate;

        // A new assessment whose collection holds one stimulus of the type (at its defaults, then the settings given as
        // display title and value pairs) and a level regulator at Level dB SPL.
        private static StimulusBase Stimulus(Type type, params object[] settings)
        {
            var assessment = new AssessmentInfo();
            assessment.BuildPartialPropertyGroup();
            StimulusCollection collection = assessment.StimulusCollection;
            var stimulus = (StimulusBase)PropertyGroupExtensions.CreateGroup(type, collection);
            // Render reaches the collection again through stimulus.GetParent(), so the stimulus
            // must be made under this collection and added to it.
            collection.Stimuli.Add(stimulus);
            // The regulator goes on the collection's transforms, not the stimulus's own.
            // TransformsSetLengthAndLevel clears this list to replace it.
            Set(Transform(collection.TransformCollection, typeof(LevelRegulatorTransform)), "Presentation Level", Level);
            // The caller's settings go on last, over the defaults the stimulus got when it was
            // created.
            Set(stimulus, settings);
            return stimulus;
        }

        /// <summary>
        /// Creates a transform of the given type under the collection and appends it after any
        /// transforms already there. It then applies the title and value pairs and returns the
        /// transform so a test can keep a reference.
        /// </summary>
        private static TransformBase Transform(TransformCollection transforms, Type type, params object[] settings)
        {
            var transform = (TransformBase)PropertyGroupExtensions.CreateGroup(type, transforms);
            transforms.Transforms.Add(transform);
            Set(transform, settings);
            return transform;
        }

        // Sets each titled field of the group's tree (all fields of that title), as the editor's widgets do.
        private static IPropertyGroup Set(IPropertyGroup group, params object[] settings)
        {
            // Settings are read as pairs: a title at each even index and its value at the next, so
            // the array needs an even count or the last value lookup runs off the end.
            for (int i = 0; i < settings.Length; i += 2)
            {
                // Walks every group in the tree and collects each field whose display title
                // matches, paired with the group that owns it. One title can therefore set fields
                // in several groups at once.
                var fields = group.GetTree().SelectMany(g => GroupLayout.Get(g.GetType()).fields
                    .Where(f => f.display.displayTitle == (string)settings[i]).Select(f => (g, f))).ToList();
                // A title that matches nothing fails the test instead of being skipped, so a
                // renamed field surfaces here.
                Assert.True(fields.Count > 0, $"No field {settings[i]}");
                foreach (var (g, f) in fields)
                {
                    // The value is set on the owning group g, not on the root group that was
                    // passed in.
                    PropertyGroupExtensions.SetField(g, f, settings[i + 1]);
                }
            }
            return group;
        }

        // Renders the stimulus's collection as the task engines do (built on the worker threads), target interval.
        private static (float[] left, float[] right) Render(ProgramRun run, StimulusBase stimulus)
        {
            StimulusCollectionRenderer renderer = ((StimulusCollection)stimulus.GetParent()).ConstructSound(1);
            // One interval, marked true, which the comment above calls the target interval.
            renderer.BuildSet(new[] { true });
            // Sounds are built on worker threads, so the test polls AllSoundsReady every
            // millisecond until run.Until's 30000 limit runs out. The assert fails if they are
            // never ready.
            Assert.True(run.Until(() =>
            {
                Thread.Sleep(1);
                return renderer.AllSoundsReady;
            }, 30000));
            // Exceptions thrown on the workers are stored in cachedExceptions rather than thrown
            // here, so an empty list is the only sign the build succeeded.
            Assert.Empty(renderer.cachedExceptions);
            // The first and only clip. Its samples alternate left and right, and Channel takes
            // index 0 for left and 1 for right.
            SimpleAudioClip clip = renderer.GetClip(0).Cache();
            Assert.Equal(2, clip.Channels);
            return (Signal.Channel(clip.Samples, 2, 0), Signal.Channel(clip.Samples, 2, 1));
        }

        /// <summary>
        /// A non-negative seconds value is the expected length. A negative value is a count of
        /// module clips, e.g. -3 expects 3 × ModuleClip + 2 × 0.5 s. CustomImportStimulus expects
        /// ClipDuration without the padding.
        /// </summary>
        [Theory]
        [InlineData(typeof(STMStimulus), 1.0)]
        [InlineData(typeof(ChiSTMStimulus), 1.0)]
        [InlineData(typeof(MultiBurstStim), 2.0)] // 40 chords of 50 ms
        [InlineData(typeof(FrequencyModulationStimulus), 1.0)]
        [InlineData(typeof(SingleClickStimulus), 0.004)] // one 4 ms click in each ear, no ITD
        [InlineData(typeof(SequentialClicksStimulus), 0.008)] // two 4 ms clicks, no delay
        [InlineData(typeof(GlideStimulus), 1.0)]
        [InlineData(typeof(SpatialReleaseStimulus), -1.0)] // talker and maskers: one CRM clip
        [InlineData(typeof(SpatialReleasePipesStimulus), -1.0)]
        [InlineData(typeof(CRMSentenceStimulus), -1.0)]
        [InlineData(typeof(CRMBabble), -1.0)]
        [InlineData(typeof(DichoticSentencesStimulus), -1.0)]
        [InlineData(typeof(DigitSequenceStimulus), -3.0)] // three digits 500 ms apart
        [InlineData(typeof(GapDetectionStimulus), 1.0)]
        [InlineData(typeof(WaveformCompositionStimulus), 1.0)]
        [InlineData(typeof(NyquestPackedTonesStimulus), 1.0)]
        [InlineData(typeof(WhiteNoiseStimulus), 1.0)]
        [InlineData(typeof(PulsedPuretoneStimulus), 1.0)]
        [InlineData(typeof(CustomImportStimulus), ModuleFiles.ClipDuration)]
        public void EachStimulusRendersItsDurationAtTheRegulatedLevel(Type type, double seconds)
        {
            using var run = new ProgramRun(false);
            // Clip-based stimuli (negative seconds) and the custom import read module files, so
            // those files are written before rendering.
            if (seconds < 0 || type == typeof(CustomImportStimulus))
                ModuleFiles.Write();
            // Negative: that many module clips (prepared with their padding), 500 ms apart
            double expected = seconds >= 0 ? seconds : -seconds * ModuleClip + (-seconds - 1) * 0.5;

            var (left, right) = Render(run, Stimulus(type));

            // The length must match within 1.1 ms, about 48 samples at 44.1 kHz.
            Assert.InRange(left.Length / Rate, expected - 0.0011, expected + 0.0011);
            // The louder ear is compared, so a stimulus that sounds in only one ear still passes.
            // Precision 1 means both values must agree once rounded to one decimal place.
            Assert.Equal(Level, Math.Max(Calibration.GetLevelSPL(Signal.Rms(left), AudioChannel.Left),
                Calibration.GetLevelSPL(Signal.Rms(right), AudioChannel.Right)), 1);
            // Errors logged by the program while rendering also fail the test.
            Assert.Empty(run.Errors);
        }

        /// <summary>
        /// With Modulation Range 0 the frequency modulation stimulus holds its carrier, so all
        /// three cases expect one steady peak, found between 100 and 5000 Hz within ±2 Hz.
        /// </summary>
        [Theory]
        [InlineData(typeof(WaveformCompositionStimulus), 1500.0, "Frequency", 1500.0)]
        [InlineData(typeof(PulsedPuretoneStimulus), 700.0, "Frequency", 700.0)]
        [InlineData(typeof(FrequencyModulationStimulus), 1200.0, "Carrier Frequency", 1200.0, "Modulation Range", 0.0)]
        public void TonesSoundAtTheirFrequency(Type type, double frequency, params object[] settings)
        {
            using var run = new ProgramRun(false);
            var (left, _) = Render(run, Stimulus(type, settings));

            Assert.InRange(Signal.PeakFrequency(left, Rate, 100, 5000), frequency - 2, frequency + 2);
        }

        /// <summary>
        /// BurstCount steps 441 samples (10 ms) at a time, so the 20 ms inter-click delay must
        /// still leave the two clicks counted apart.
        /// </summary>
        [Theory]
        [InlineData(typeof(PulsedPuretoneStimulus), 5, "Pulse Count", 5)]
        [InlineData(typeof(SequentialClicksStimulus), 2, "InterClick Delay", 20.0)]
        [InlineData(typeof(MultiBurstStim), 12, "Chord Count", 12, "InterChord Interval", 30.0)]
        public void BurstsAreCountedAndSeparatedAsSet(Type type, int bursts, params object[] settings)
        {
            using var run = new ProgramRun(false);
            var (left, right) = Render(run, Stimulus(type, settings));

            // Either ear, in 10 ms steps
            Assert.Equal(bursts, Signal.BurstCount(left.Zip(right, (a, b) => Math.Max(Math.Abs(a), Math.Abs(b))).ToArray(), 441));
        }

        [Fact]
        public void ClicksInEachEarAreTheirDelayApart()
        {
            using var run = new ProgramRun(false);
            // With an ITD of 5 ms the left ear is taken as the early click and the right as the
            // late one.
            var (early, late) = Render(run, Stimulus(typeof(SingleClickStimulus), "ITD", 5.0));

            // Each click's centre of energy
            double Centre(float[] x) => x.Select((v, i) => i * (double)v * v).Sum() / x.Sum(v => (double)v * v) / Rate;
            // The centre of energy is the sum of i·v² over the sum of v², divided by Rate to give
            // seconds. The difference must equal 0.005 s when both are rounded to 0.0001 s.
            Assert.Equal(0.005, Centre(late) - Centre(early), 4);
        }

        [Theory]
        [InlineData(20.0)]
        [InlineData(80.0)]
        public void GapIsSilentForItsDuration(double gapMs)
        {
            using var run = new ProgramRun(false);
            // For a 20 ms gap the longest silence must fall between 17.5 and 20 ms.
            var (left, _) = Render(run, Stimulus(typeof(GapDetectionStimulus), "Gap Duration", gapMs));

            // Less the 1 ms ramps at the gap's edges
            Assert.InRange(Signal.LongestSilence(left, Rate), gapMs / 1000 - 0.0025, gapMs / 1000);
        }

        [Theory]
        [InlineData(0, 1400.0)] // Up
        [InlineData(1, 600.0)] // Down
        public void GlideSweepsFromTheCarrierToTheChangedFrequency(int direction, double final)
        {
            using var run = new ProgramRun(false);
            var (left, _) = Render(run, Stimulus(typeof(GlideStimulus), "Carrier Frequency", 1000.0,
                "Frequency Change", 400.0, "Direction", direction));

            // 50 ms windows 50 ms in from each end: a linear sweep is 7.5 % of its way from either end there
            double At(int start) => Signal.PeakFrequency(left.Skip(start).Take(2205).ToArray(), Rate, 200, 3000);
            // On the default 1 s glide the windows are centred 75 ms from each end, 7.5 % of the
            // sweep. Up (direction 0) expects 1030 Hz near the start and 1370 Hz near the end.
            // Down expects 970 Hz and 630 Hz, each within ±15 Hz.
            Assert.InRange(At(2205), 1000 + 0.075 * (final - 1000) - 15, 1000 + 0.075 * (final - 1000) + 15);
            Assert.InRange(At(left.Length - 4410), final - 0.075 * (final - 1000) - 15, final - 0.075 * (final - 1000) + 15);
        }

        [Fact]
        public void FrequencyModulationSwingsOverItsRangeAtItsRate()
        {
            using var run = new ProgramRun(false);
            // Carrier 1000 Hz and range 100 Hz make the modulated ear swing between 900 and 1100
            // Hz, five times a second.
            var (left, right) = Render(run, Stimulus(typeof(FrequencyModulationStimulus), "Carrier Frequency", 1000.0,
                "Modulation Rate", 5.0, "Modulation Range", 100.0));

            // One ear is modulated, the other is the steady reference
            double[] frequency = new[] { left, right }.Select(x => Signal.InstantaneousFrequency(x, Rate, 441)).OrderBy(f => f.Max()).Last();
            Assert.InRange(frequency.Max(), 1100 - 10, 1100 + 10);
            Assert.InRange(frequency.Min(), 900 - 10, 900 + 10);
            // InstantaneousFrequency gives one value per 441 samples, i.e. 100 per second, which
            // is the 100 passed here. The dominant rate, searched between 1 and 30 Hz, must round
            // to 5.
            Assert.Equal(5.0, Signal.DominantRate(frequency, 100, 1, 30), 0);
        }

        // The pod calibration's narrow band as its panel plays it: 30 s of carriers on the bins of its power-of-two segment,
        // at the RMS asked for, in the ear named, its power between its edges.
        [Fact]
        public void PodCalibrationBandHoldsItsRmsBetweenItsEdgesInOneEar()
        {
            // The band is built and read directly, with no ProgramRun or renderer, and with an
            // empty transform list.
            var band = new global::Stimuli.CustomCalibration.PodCalibrationBand
            {
                ApplyToTargetInterval = true, LowerFrequency = 1000, UpperFrequency = 1260, TargetRMS = 0.5, PresentationChannel = AudioChannel.Right,
                TransformCollection = new TransformCollection { Transforms = new System.Collections.Generic.List<TransformBase>() },
            };
            // 30 s of interleaved stereo is 2 × 30 × 44100 = 2,646,000 floats, and Read must fill
            // every one.
            float[] samples = new float[2 * 30 * (int)Rate];
            Assert.Equal(samples.Length, band.ConstructSound().BuildStream().Read(samples, 0, samples.Length));
            float[] left = Signal.Channel(samples, 2, 0), right = Signal.Channel(samples, 2, 1);

            // PresentationChannel is Right, so the left ear must be exactly silent.
            Assert.Equal(0.0, Signal.Rms(left));
            Assert.Equal(0.5, Signal.Rms(right), 2);
            // One second of the right ear, taken from 1 s in.
            float[] second = right.Skip((int)Rate).Take((int)Rate).ToArray();
            Assert.InRange(Signal.PeakFrequency(second, Rate, 500, 2000), 1000, 1260);
            // Power is averaged over each whole hertz from 1000 to 1260 Hz (261 values). It must
            // exceed 100 times the power at 1600 Hz, i.e. stay more than 20 dB above the level
            // outside the band.
            Assert.True(Enumerable.Range(1000, 261).Average(f => Signal.Power(second, Rate, f)) > 100 * Signal.Power(second, Rate, 1600));
        }

        [Fact]
        public void AmplitudeModulationTransformModulatesAtItsRate()
        {
            using var run = new ProgramRun(false);
            StimulusBase tone = Stimulus(typeof(WaveformCompositionStimulus));
            // The transform goes on the tone's own transforms, after the collection's regulator.
            // Bounds and centre are all 8 Hz with a roving radius of 0, which pins the rate at 8
            // Hz.
            Transform(tone.TransformCollection, typeof(AmplitudeModulationTransform), "Rate Lower Bound", 8.0, "Rate Upper Bound", 8.0,
                "Rate Central Value", 8.0, "Rate Roving Radius", 0.0);
            var (left, _) = Render(run, tone);

            // The envelope is taken in 441-sample frames, giving the 100 values per second passed
            // to DominantRate.
            Assert.Equal(8.0, Signal.DominantRate(Signal.Envelope(left, 441), 100, 1, 30), 0);
        }

        // A ripple of 2 cycles per octave moving at 4 Hz over tones 1/8 octave apart: each tone's power rises and falls at
        // 4 Hz, a quarter cycle later than the tone below it when the ripple moves up, earlier when it moves down.
        [Theory]
        [InlineData(typeof(STMStimulus), 0, 707.1, 771.1)]
        [InlineData(typeof(STMStimulus), 1, 707.1, 771.1)]
        [InlineData(typeof(ChiSTMStimulus), 0, 707.1, 771.1)]
        [InlineData(typeof(ChiSTMStimulus), 1, 707.1, 771.1)]
        public void SpectralRippleMovesAcrossTheTonesAtTheTemporalRate(Type type, int direction, double lower, double upper)
        {
            // Both layouts put tones 1/8 octave apart. Band: 500 to 2000 Hz in 17 components gives
            // 16 steps over 2 octaves, and the 5th and 6th components are 500·2^(4/8) ≈ 707.1 Hz
            // and 500·2^(5/8) ≈ 771.1 Hz. Chi: from 250 Hz the 13th and 14th tones are
            // 250·2^(12/8) and 250·2^(13/8), the same pair.
            using var run = new ProgramRun(false);
            StimulusBase stimulus = Stimulus(type, "Direction", direction, "Spectral Modulation Rate", 2.0, "Temporal Modulation Rate", 4.0);
            if (stimulus is STMStimulus stm)
            {
                // The stimulus's carrier distribution is replaced by a band distribution made
                // under the stimulus, and its bounds and count are set through Set.
                stm.CarrierDistribution = (ICarrierDistribution)Set(PropertyGroupExtensions.CreateGroup(typeof(BandCarrierDistribution), stm),
                    "Band Lower Bound", 500.0, "Band Upper Bound", 2000.0, "Component Count", 17);
            }
            else
            {
                Set(stimulus, "Lowest Frequency", 250.0, "Frequency Spacing (Hz if linear, octaves if logarithmic)", 0.125);
            }
            var (left, _) = Render(run, stimulus);

            double[] low = Signal.PowerOverTime(left, Rate, lower, 441), high = Signal.PowerOverTime(left, Rate, upper, 441);
            Assert.Equal(4.0, Signal.DominantRate(low, 100, 1, 30), 0);
            // IEEERemainder wraps the phase difference into −π to π, so a lag near 2π reads as
            // near 0.
            double lag = Math.IEEERemainder(Signal.Lag(high, 100, 4.0) - Signal.Lag(low, 100, 4.0), 2 * Math.PI);
            // A quarter cycle is π/2 and the test accepts π/4 to 3π/4. The sign is flipped for
            // direction 1 so a downward ripple must show the opposite lag.
            Assert.InRange(lag * (direction == 0 ? 1 : -1), Math.PI / 4, 3 * Math.PI / 4);
        }

        // Transforms on a 500 ms 1 kHz tone set to 60 dB SPL: the rendered length and each ear's level.
        [Theory]
        [InlineData(typeof(PadderTransform), 1.5, 55.23, 55.23, "Duration", 500.0)]
        [InlineData(typeof(TruncatorTransform), 0.2, 60.0, 60.0, "Duration", 200.0)]
        [InlineData(typeof(DelayTransform), 0.51, 59.91, 59.91, "Sample Shift", 441)]
        [InlineData(typeof(ChannelMaskTransform), 0.5, 60.0, double.NegativeInfinity)]
        [InlineData(typeof(InterauralInversionTransform), 0.5, 60.0, 60.0)]
        [InlineData(typeof(LevelRegulatorTransform), 0.5, 70.0, 70.0, "Presentation Level", 70.0)]
        [InlineData(typeof(BiQuadFilterTransform), 0.5, 32.0, 32.0, "Filter Type", 2, "Critical Frequency", 200.0)] // 2nd order lowpass: -28 dB at 1 kHz
        public void TransformsSetLengthAndLevel(Type type, double seconds, double left, double right, params object[] settings)
        {
            using var run = new ProgramRun(false);
            // The default regulator that Stimulus put on the collection is cleared just below. The
            // only regulator left is the 60 dB one on the tone, and the transform under test is
            // appended after it.
            StimulusBase tone = Stimulus(typeof(WaveformCompositionStimulus), "Duration", 500.0);
            ((StimulusCollection)tone.GetParent()).TransformCollection.Transforms.Clear();
            Transform(tone.TransformCollection, typeof(LevelRegulatorTransform), "Presentation Level", 60.0);
            Transform(tone.TransformCollection, type, settings);
            var (l, r) = Render(run, tone);

            Assert.InRange(l.Length / Rate, seconds - 0.0011, seconds + 0.0011);
            // Each ear must match its expected level within ±0.6 dB.
            Assert.InRange(Calibration.GetLevelSPL(Signal.Rms(l), AudioChannel.Left), left - 0.6, left + 0.6);
            Assert.InRange(Calibration.GetLevelSPL(Signal.Rms(r), AudioChannel.Right), right - 0.6, right + 0.6);
            Assert.Empty(run.Errors);
        }
    }
}
