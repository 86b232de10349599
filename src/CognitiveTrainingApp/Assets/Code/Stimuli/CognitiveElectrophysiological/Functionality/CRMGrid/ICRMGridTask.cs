/*
 * Specifies what a CRM grid task supplies: whether trials can be interrupted or advance on their
 * own, the interval between trials, and the binary-outcome algorithm it runs with.
 */
using Newtonsoft.Json.Linq;

using RALNOFEN.Study;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;
using RALNOFEN.Audio;
using RALNOFEN.Utility;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;

using Stimuli.Synthesized;

using ACT;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli
{
    public interface ICRMGridTask
    {
        bool Interruptible { get; }
        bool AutoAdvance { get; }
        double InterTrialInterval { get; }

        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
