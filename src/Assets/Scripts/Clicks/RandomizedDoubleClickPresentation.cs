/*
 * Chooses the leading click channel at random and derives the following channel from it through
 * FollowingChannel. GenerationFrequency decides where the drawn channel is kept and when a new one
 * is drawn. A shared field serves per-block and per-stimulus draws, a thread-local slot serves
 * per-unit-task draws, and per-buffer mode draws again on every read. InitiatePhase is the entry
 * point that draws and stores new values. It must be called for the phases in use before the
 * channel queries, or they return the stored default.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Randomized Leading Channel")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [EnumDropdownDisplay("FollowingChannel", "Following Click Channel", 0, "GetFollowingChoices")]
    public class RandomizedDoubleClickPresentation
        : RandomizingStimulusPropertyGroup, IDoubleClickPresentationOptions
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("FollowingChannel")]
        public FollowingChannelBehavior FollowingChannel { get; set; }

        /// <summary>
        /// This holds the drawn channel for PerStimBlock and PerStim, and as a fallback for unknown
        /// frequencies. It is shared across threads.
        /// </summary>
        private AudioChannel _audioChannel;
        /// <summary>
        /// In PerUnitTask mode each thread keeps its own channel, so tasks built in parallel do not
        /// overwrite one another. A thread that has not drawn yet reads Both.
        /// </summary>
        private readonly ThreadLocal<AudioChannel> _threadLocalAudioChannel = new ThreadLocal<AudioChannel>(() => AudioChannel.Both);

        /// <summary>
        /// Reads and writes are routed by GenerationFrequency. Changing the frequency between a
        /// draw and a read can therefore read a different store from the one that was written.
        /// </summary>
        private AudioChannel AudioChannel
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.PerUnitTask: return _threadLocalAudioChannel.Value;
                    case GenerationPhase.PerStimBlock: return _audioChannel;
                    case GenerationPhase.PerStim: return _audioChannel;
                    // In per-buffer mode nothing is stored. Each read draws a new value, and the
                    // primary and secondary queries each read this property.
                    case GenerationPhase.PerSoundBuffer: return GetRandomValue();
                    default:
                        Debug.LogError($"Unexpected {nameof(GenerationPhase)}: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
            set
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.PerUnitTask:
                        _threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.PerStimBlock:
                    case GenerationPhase.PerStim:
                        _audioChannel = value;
                        break;
                    // The setter ignores the value in per-buffer mode, because the getter never
                    // reads a stored value there.
                    case GenerationPhase.PerSoundBuffer: break;
                    default:
                        Debug.LogError($"Unexpected {nameof(GenerationPhase)}: {GenerationFrequency}");
                        _audioChannel = value;
                        break;
                }
            }
        }

        AudioChannel IDoubleClickPresentationOptions.GetPrimaryAudioChannel()
        {
            return AudioChannel;
        }

        AudioChannel IDoubleClickPresentationOptions.GetSecondaryAudioChannel()
        {
            // The secondary channel is found by passing the current AudioChannel read through the
            // FollowingChannel rule.
            return FollowingChannel.ToChannel(AudioChannel);
        }

        private AudioChannel GetRandomValue()
        {
            // The drawn integer is cast straight to AudioChannel, so which channels can come out
            // depends on that enum's numeric values.
            return (AudioChannel)Randomizer.Next(0, 2);
        }

        /// <summary>
        /// PerStimBlock always draws a channel, and the setter then stores it wherever
        /// GenerationFrequency directs. PerUnitTask and PerStim draw only when they match
        /// GenerationFrequency. For example, with GenerationFrequency set to PerStim,
        /// InitiatePhase(PerUnitTask) does nothing and InitiatePhase(PerStim) draws a channel into
        /// _audioChannel.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.PerStimBlock:

                    AudioChannel = GetRandomValue();
                    break;

                case GenerationPhase.PerUnitTask:
                case GenerationPhase.PerStim:
                    if (phase == GenerationFrequency)
                    {
                        AudioChannel = GetRandomValue();
                    }
                    break;
                // Per-buffer values come from the getter, so this phase has nothing to do.
                case GenerationPhase.PerSoundBuffer:
                    break;
                default:
                    Debug.LogError($"Unexpected {nameof(GenerationPhase)} value: {phase}");
                    break;
            }
        }

        //  This odd organization is necessary because RALNOFEN_Template wants static functions as inputs to EnumDropdownDisplay,
        //  and it was decided that the public modifier should be added to these EnumDisplayAttribute types.
        public static List<ValueNamePair> GetFollowingChoices()
        {
            return new List<ValueNamePair>() {
                new ValueNamePair((int)FollowingChannelBehavior.Same, FollowingChannelBehavior.Same.ToDisplayName()),
                new ValueNamePair((int)FollowingChannelBehavior.Opposite, FollowingChannelBehavior.Opposite.ToDisplayName()),
                new ValueNamePair((int)FollowingChannelBehavior.Both, FollowingChannelBehavior.Both.ToDisplayName())
            };
        }
    }
}
