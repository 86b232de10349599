/*
 * Specifies what a digit sequence task supplies: whether trials can be interrupted, whether
 * feedback is shown, the interval between trials, and the binary-outcome algorithm it runs with.
 */
using Newtonsoft.Json.Linq;

using RALNOFEN.Study;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Scripting.Information;
using static RALNOFEN.Scripting.Types.TypedVariableMap;

using Stimuli.Synthesized;

using ACT;
using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli
{
    public interface IDigitSequenceTask
    {
        bool Interruptible { get; }
        bool DisplayFeedback { get; }
        double InterTrialInterval { get; }

        /// <summary>
        /// Same algorithm kind as the CRM grid and sentence tasks, so all three can share outcome
        /// handling.
        /// </summary>
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
