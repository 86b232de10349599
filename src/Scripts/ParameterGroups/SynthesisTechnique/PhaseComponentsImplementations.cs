/*
 * Gives every frequency an initial phase from the selected IPhaseValue. Select calls GetPhase
 * again for each element every time the result is enumerated, so the phase count equals the
 * frequency count while the frequency values themselves are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Independent", "", ChoiceRenderingModifier.None)]
    public class IndependentPhaseComponent : StimulusPropertyGroup, IPhaseComponents
    {
        [AppendSelection(
            typeof(RandomPhase0123Value),
            typeof(FixedPhaseValue),
            typeof(ControlledPhaseValue))]
        [PropertyGroupTitle("Initial Phase", "")]
        public IPhaseValue InitialPhase { get; set; }

        IEnumerable<double> IPhaseComponents.GetPhases(IEnumerable<double> frequencies)
        {
            return frequencies.Select(x => InitialPhase.GetPhase());
        }
    }
}
