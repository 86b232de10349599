/*
 * Chooses the leading channel of a single click at random and keeps it according to
 * GenerationFrequency. It uses the same storage scheme as the double-click version: a shared field
 * for block and stimulus draws, a thread-local slot for unit tasks, and a new draw on every read
 * in per-buffer mode. InitiatePhase draws and stores new values, and GetLeadingAudioChannel reads
 * whatever the current mode points to.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Threading;
using UnityEngine;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Randomized", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    public class RandomizedSingleClickPresentation
        : RandomizingStimulusPropertyGroup,
            ISingleClickPresentationOptions
    {
        private AudioChannel _audioChannel;

        /// <summary>
        /// Each thread gets its own per-unit-task channel. It reads Both until InitiatePhase stores
        /// a draw on that thread.
        /// </summary>
        private readonly ThreadLocal<AudioChannel> _threadLocalAudioChannel = new ThreadLocal<AudioChannel>(() => AudioChannel.Both);

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        private AudioChannel AudioChannel
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.PerUnitTask: return _threadLocalAudioChannel.Value;
                    case GenerationPhase.PerStimBlock: return _audioChannel;
                    case GenerationPhase.PerStim: return _audioChannel;
                    // In per-buffer mode every call to GetLeadingAudioChannel draws anew instead
                    // of reading a stored value.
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
                    // Values set in per-buffer mode are dropped, since reads never consult storage
                    // there.
                    case GenerationPhase.PerSoundBuffer: break;
                    default:
                        Debug.LogError($"Unexpected {nameof(GenerationPhase)}: {GenerationFrequency}");
                        _audioChannel = value;
                        break;
                }
            }
        }

        AudioChannel ISingleClickPresentationOptions.GetLeadingAudioChannel()
        {
            return AudioChannel;
        }

        private AudioChannel GetRandomValue()
        {
            // The result of Randomizer.Next(0, 2) is cast to AudioChannel, so the possible
            // channels follow from that enum's numeric values.
            return (AudioChannel)Randomizer.Next(0, 2);
        }

        /// <summary>
        /// A block start always draws, and the value lands in the store chosen by
        /// GenerationFrequency. Unit-task and stimulus phases draw only when they equal
        /// GenerationFrequency, and per-buffer phases need no action.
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
                case GenerationPhase.PerSoundBuffer:
                    break;
                default:
                    Debug.LogError($"Unexpected {nameof(GenerationPhase)} value: {phase}");
                    break;
            }
        }
    }
}
