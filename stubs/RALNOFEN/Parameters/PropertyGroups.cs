// Working replacement of the RALNOFEN tools library: property groups, their tree and their generation phases.
using System;
using System.Collections.Generic;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters
{
    //Four phases under several families of names (each switch in the program uses one family):
    //0 per call, 1 per rendering thread/buffer, 2 per trial/set (the selectable one), 3 once per run
    public enum GenerationPhase
    {
        None = 0, TRIAL = 0, Initiation = 0, PerBlock = 0, PerSoundBuffer = 0, Stimulus = 0, NewTrial = 0,
        BeforePlay = 0, SequenceCreation = 0,
        Call = 1, NONE = 1, Construction = 1, PerTrial = 1, PerUnitTask = 1, Thread = 1, NewTrack = 1,
        BeforeRepBlock = 1, RunCreation = 1, PerSample = 1,
        Trial = 2, VALIDATION = 2, Intermission = 2, PerSound = 2, PerStim = 2, NewSet = 2, BeforeName = 2,
        PanelCreation = 2, Control = 2, NextTrial = 2,
        Block = 3, MISC = 3, Wrapup = 3, PerItem = 3, PerStimBlock = 3, Playback = 3, NewStimulus = 3,
        BeforeRender = 3, StimulusCreation = 3, OneTime = 3
    }

    //How often a randomizing value is drawn again (same numbering as GenerationPhase)
    public enum GenerationFrequency
    {
        PerCall = 0,
        PerStep = 1,
        PerTrial = 2,
        PerRun = 3
    }

    [Flags]
    public enum StepStatus
    {
        None = 0,
        OutOfBounds = 1,
        LowerBound = 2,
        UpperBound = 4
    }

    public enum PlotType
    {
        LinePlot = 0,
        Envelope,
        PSD,
        NarrowSpectrogram,
        WideSpectrogram,
        MAX
    }

    public static class PlotTypeExtensions
    {
        public static string ToDisplayName(this PlotType plotType)
        {
            switch (plotType)
            {
                case PlotType.LinePlot: return "Waveform";
                case PlotType.Envelope: return "Envelope";
                case PlotType.PSD: return "Power Spectral Density";
                case PlotType.NarrowSpectrogram: return "Narrowband Spectrogram";
                case PlotType.WideSpectrogram: return "Wideband Spectrogram";
                default: return plotType.ToString();
            }
        }
    }

    //A step of a controlled value and the value there
    public struct Step<T>
    {
        public readonly int index;
        public readonly T value;

        public Step(int index, T value)
        {
            this.index = index;
            this.value = value;
        }
    }

    public class ValueNamePair
    {
        public readonly int value;
        public readonly string name;

        public ValueNamePair(int value, string name)
        {
            this.value = value;
            this.name = name;
        }

        public int Value => value;
        public string Name => name;
    }

    public interface IPropertyGroup
    {
        string ItemTitle { get; set; }
        IPropertyGroup GetParent();
        void SetParent(IPropertyGroup parent);
    }

    //A property group that draws random values
    public interface IRandomizer
    {
        void AssignRandomizer(Func<Random> randomizerGetter);
    }

    //A property group that runs a script against the battery's variables
    public interface IBescriptedPropertyGroup : IPropertyGroup
    {
        int InitPriority { get; }
        void Initialize(GlobalRuntimeContext globalContext);
        void UpdateStateVarRectifier(InputRectificationContainer rectifier);
    }

    public class CommonPropertyGroup : IPropertyGroup
    {
        private IPropertyGroup parent;
        private string itemTitle = "";

        public string ItemTitle
        {
            get
            {
                var titleProperty = GroupLayout.Get(GetType()).itemTitle;
                return titleProperty != null ? (string)titleProperty.GetValue(this) : itemTitle;
            }
            set
            {
                var titleProperty = GroupLayout.Get(GetType()).itemTitle;
                if (titleProperty != null)
                {
                    titleProperty.SetValue(this, value);
                }
                else
                {
                    itemTitle = value;
                }
            }
        }

        public IPropertyGroup GetParent()
        {
            return parent;
        }

        public void SetParent(IPropertyGroup parent)
        {
            this.parent = parent;
        }

        public string GetGroupPath(bool includeSelf = true)
        {
            return PropertyGroupExtensions.GetGroupPath(this, includeSelf);
        }

        public LightJson.JsonObject Serialize()
        {
            return PropertyGroupExtensions.Serialize(this);
        }

        public void Deserialize(LightJson.JsonObject data)
        {
            PropertyGroupExtensions.Deserialize(this, data);
        }
    }

    //A property group of a stimulus or task, told of each generation phase
    public class StimulusPropertyGroup : CommonPropertyGroup
    {
        public virtual void InitiatePhase(GenerationPhase phase)
        {
        }
    }

    public class RandomizingStimulusPropertyGroup : StimulusPropertyGroup, IRandomizer
    {
        private Func<Random> randomizerGetter;
        private static readonly Random fallback = new Random();

        protected Random Randomizer => randomizerGetter?.Invoke() ?? fallback;

        void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter)
        {
            this.randomizerGetter = randomizerGetter;
        }
    }
}
