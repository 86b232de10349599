// The custom selection task's configuration, up to four labelled answers collected after each sound.
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.FixedCollection;

namespace Stimuli
{
    /// <summary>
    /// Display names link these field definitions to the DisplayInputField keys below. Buttons 1
    /// and 2 default to "1" and "2" and buttons 3 and 4 to empty, and both durations run from 0 to
    /// 100000 ms.
    /// </summary>
    [PropertyChoiceTitle("Custom Selection", "CustomSelectionTask"),
     StringFieldDisplay("InstructionsText", "Instructions", ""),
     StringFieldDisplay("Button1Text", "Button 1 Label", "1"),
     StringFieldDisplay("Button2Text", "Button 2 Label", "2"),
     StringFieldDisplay("Button3Text", "Button 3 Label", ""),
     StringFieldDisplay("Button4Text", "Button 4 Label", ""),
     DoubleFieldDisplay("InterTrialDuration", "InterTrial Duration", 500.0, 0.0, 100000.0, "ms"),
     DoubleFieldDisplay("InterStimulusDelay", "Delay Before Answering", 0.0, 0.0, 100000.0, "ms"),
     StringFieldDisplay("AverageResponse", "Average Response Output", "")]
    public class CustomSelectionTask : StimulusPropertyGroup, ITaskConfiguration, ICustomSelectionTask
    {
        [DisplayInputField("InstructionsText")] public string InstructionsText { get; set; }
        [DisplayInputField("Button1Text")] public string Button1Text { get; set; }
        [DisplayInputField("Button2Text")] public string Button2Text { get; set; }
        [DisplayInputField("Button3Text")] public string Button3Text { get; set; }
        [DisplayInputField("Button4Text")] public string Button4Text { get; set; }
        /// <summary>
        /// Kept in milliseconds as entered; the ICustomSelectionTask members below divide by 1000,
        /// so the default 500 becomes 0.5.
        /// </summary>
        [DisplayInputField("InterTrialDuration")] public double InterTrialDuration { get; set; }
        [DisplayInputField("InterStimulusDelay")] public double InterStimulusDelay { get; set; }

        /// <summary>
        /// The response collection algorithm is chosen from these three types.
        /// </summary>
        [AppendSelection(typeof(FixedCollectionAlgorithm), typeof(ExpandingCollectionAlgorithm), typeof(ScriptedCollectionAlgorithm))]
        public IResponseCollectionAlgorithm Algorithm { get; set; }

        [DisplayOutputFieldKey("AverageResponse")] public string AverageResponseKey { get; set; }
        /// <summary>
        /// Written only through SubmitAverageResponse; AverageResponseKey names the output it is
        /// reported under.
        /// </summary>
        [OutputField("AverageResponse")] public double AverageResponse { get; set; }

        TaskType ITaskConfiguration.GetTaskType() => TaskType.CustomSelection;

        /// <summary>
        /// Both interfaces hand back the same Algorithm object, one typed as IAlgorithm and the
        /// other as IResponseCollectionAlgorithm.
        /// </summary>
        IAlgorithm ITaskConfiguration.GetAlgorithm() => Algorithm;

        // durations stored in milliseconds
        double ICustomSelectionTask.InterTrialDuration => 0.001 * InterTrialDuration;

        /// <summary>
        /// For example, a delay of 250 ms is read through the interface as 0.25.
        /// </summary>
        double ICustomSelectionTask.InterStimulusDelay => 0.001 * InterStimulusDelay;

        void ICustomSelectionTask.SubmitAverageResponse(double responseValue) => AverageResponse = responseValue;

        IResponseCollectionAlgorithm ICustomSelectionTask.GetAlgorithm() => Algorithm;
    }
}
