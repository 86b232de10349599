
/*
 * Holds the settings for the digit sequence task: a feedback flag, an interruptible flag, a
 * binary-outcome algorithm picked from a fixed list of types, and an intertrial interval choice.
 * ITaskConfiguration reports the DigitSequence task type and the algorithm, while
 * IDigitSequenceTask passes the same values on to the task.
 */
namespace Stimuli.DigitSequence
{
	[RALNOFEN.Parameters.BoolDisplayAttribute("DisplayFeedback", "Display Feedback", true)]
	[RALNOFEN.Parameters.BoolDisplayAttribute("Interruptable", "Interruptible", false)]
	[RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Digit Sequence", "", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
	public class DigitSequenceTask : RALNOFEN.Parameters.StimulusPropertyGroup, ITaskConfiguration, RALNOFEN.Parameters.IPropertyGroup, IDigitSequenceTask
	{
		[RALNOFEN.Parameters.DisplayInputFieldAttribute("DisplayFeedback")]
		public bool DisplayFeedback
		{
			get;
			set;
		}

		[RALNOFEN.Parameters.DisplayInputFieldAttribute("Interruptable")]
		public bool Interruptible
		{
			get;
			set;
		}

		[RALNOFEN.Parameters.AppendSelectionAttribute(typeof(RALNOFEN.Parameters.Algorithms.SimpleStaircase.SimpleStaircaseAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.Progressive.ProgressiveAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm), typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm))]
		public RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm Algorithm
		{
			get;
			set;
		}

		[RALNOFEN.Parameters.AppendSelectionAttribute(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
		public IIntertrialInterval IntertrialInterval
		{
			get;
			set;
		}

		TaskType ITaskConfiguration.GetTaskType()
		{
			return TaskType.DigitSequence;
		}

		RALNOFEN.Parameters.Algorithms.IAlgorithm ITaskConfiguration.GetAlgorithm()
		{
			return Algorithm;
		}

		// IDigitSequenceTask
		bool IDigitSequenceTask.DisplayFeedback => DisplayFeedback;

		/// <summary>
		/// Read from the chosen interval object on every access; IntertrialInterval must be set.
		/// </summary>
		double IDigitSequenceTask.InterTrialInterval => IntertrialInterval.GetDuration();

		bool IDigitSequenceTask.Interruptible => Interruptible;

		/// <summary>
		/// Returns the same instance as ITaskConfiguration.GetAlgorithm.
		/// </summary>
		RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm IDigitSequenceTask.GetAlgorithm()
		{
			return Algorithm;
		}
	}
}
