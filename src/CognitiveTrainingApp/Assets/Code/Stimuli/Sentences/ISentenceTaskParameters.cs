/*
 * Sentence task settings: intertrial and feedback times, whether sentences are masked, and the
 * binary-outcome algorithm.
 */
using RALNOFEN.Parameters.Algorithms;

namespace Stimuli
{
    public interface ISentenceTaskParameters
    {
        double InterTrialInterval { get; }
        double FeedbackDuration { get; }
        bool MaskSentences { get; }

        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
