/*
 * Draws the ripple direction at random and keeps it for as long as the configured
 * GenerationFrequency requires. InitiatePhase writes fresh draws through the RippleDirection
 * property. The setter routes each value to a per-thread slot, to a shared field or to nowhere.
 * The getter reads from the same place, or draws anew for BeforePlay.
 */
using RALNOFEN.Parameters;
using UnityEngine;
using System.Threading;
namespace Stimuli.STM
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RandomRippleDirection : RandomizingStimulusPropertyGroup, IRippleDirection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        RippleDirection IRippleDirection.GetRippleDirection(bool target) => RippleDirection;
        /// <summary>
        /// Holds RippleDirection.MAX on each thread until a draw made under BeforeRepBlock is
        /// written on that thread.
        /// </summary>
        private ThreadLocal<RippleDirection> _threadLocalRippleDirection =
            new ThreadLocal<RippleDirection>(()=>RippleDirection.MAX);

        private RippleDirection _rippleDirection;
        private RippleDirection RippleDirection
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.BeforePlay:
                        // Each read under BeforePlay is an independent draw.
                        return GetRandomValue();
                    case GenerationPhase.BeforeRepBlock:
                        return _threadLocalRippleDirection.Value;
                    case GenerationPhase.BeforeName:
                        // BeforeName reads the shared field, so all threads see the same value.
                        return _rippleDirection;
                    default:
                        // Any other frequency logs an error and falls back to the shared field.
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _rippleDirection;
                }
            }
            set
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.BeforeRepBlock:
                        _threadLocalRippleDirection.Value = value;
                        break;
                    case GenerationPhase.BeforeName:
                    case GenerationPhase.BeforeRender:
                        _rippleDirection = value;
                        break;
                    case GenerationPhase.BeforePlay:
                        // Nothing is stored for BeforePlay, because the getter draws afresh
                        // instead.
                        break;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        _rippleDirection = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Turns Randomizer's draw for the range 0 to 2 into a direction with a plain enum cast.
        /// </summary>
        private RippleDirection GetRandomValue() => (RippleDirection) Randomizer.Next(0, 2);


        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                // BeforeRender draws on every call whatever the frequency. The setter then decides
                // where, or whether, the value is kept.
                case GenerationPhase.BeforeRender:
                    RippleDirection = GetRandomValue();
                    break;
                // These cases match only when the phase equals the configured frequency, so that
                // frequency's value is redrawn at each of its own phases.
                case GenerationPhase.BeforeRepBlock when phase == GenerationFrequency:
                case GenerationPhase.BeforeName when phase == GenerationFrequency:
                    RippleDirection = GetRandomValue();
                    break;
                // Phases that don't match the configured frequency land here and leave the stored
                // value unchanged.
                case GenerationPhase.BeforePlay:
                case GenerationPhase.BeforeRepBlock:
                case GenerationPhase.BeforeName:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }
    }
}
