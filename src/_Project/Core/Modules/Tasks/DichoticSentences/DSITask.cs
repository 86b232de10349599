/*
 * Holds the settings for the dichotic sentences task: a feedback duration, a mask-sentences flag,
 * an intertrial interval choice and a binary-outcome algorithm picked from a fixed list of types.
 * It exposes them through two interfaces: ITaskConfiguration reports the DSI task type and the
 * algorithm, and ISentenceTaskParameters passes the same values to the running task.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DichoticSentences
{
	[PropertyChoiceTitle("Dichotic Sentences", "", ChoiceRenderingModifier.None)]
	[DoubleFieldDisplayAttribute("FeedbackDuration", "Feedback Duration", 1.0, 0, 100, "s")]
	[BoolDisplayAttribute("MaskSentences", "Mask Sentences During Playback", false)]
	public class DSITask : StimulusPropertyGroup, ITaskConfiguration, ISentenceTaskParameters
	{
		[DisplayInputField("FeedbackDuration")]
		public double FeedbackDuration { get; set; }

		[AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
		public IIntertrialInterval IntertrialInterval { get; set; }

		[DisplayInputField("MaskSentences")]
		public bool MaskSentences { get; set; }

		[AppendSelection(typeof(RALNOFEN.Parameters.Algorithms.SimpleStaircase.SimpleStaircaseAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.Progressive.ProgressiveAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm))]
		public RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm Algorithm { get; set; }

		TaskType ITaskConfiguration.GetTaskType()
		{
			return TaskType.DSI;
		}

		RALNOFEN.Parameters.Algorithms.IAlgorithm ITaskConfiguration.GetAlgorithm()
		{
			return Algorithm;
		}

		// ISentenceTaskParameters
		double ISentenceTaskParameters.FeedbackDuration => FeedbackDuration;

		/// <summary>
		/// Evaluated on each read rather than stored, so it reflects whichever interval object is
		/// set at that moment; IntertrialInterval must be non-null when read.
		/// </summary>
		double ISentenceTaskParameters.InterTrialInterval => IntertrialInterval.GetDuration();

		bool ISentenceTaskParameters.MaskSentences => MaskSentences;

		/// <summary>
		/// Returns the same Algorithm instance as ITaskConfiguration.GetAlgorithm.
		/// </summary>
		RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm ISentenceTaskParameters.GetAlgorithm()
		{
			return Algorithm;
		}
	}
}
