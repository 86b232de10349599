/*
 * Property group a stage can carry to decide from the global runtime context whether it runs, to
 * validate its current values, and to update a state-variable rectifier.
 */
using LightJson;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyGroupTitle("Stage Precursor", "")]
    public interface IStagePrecursor : IPropertyGroup
    {
        bool GetShouldRun(GlobalRuntimeContext globalContext);
        bool CurrentValuesValid();
        void UpdateStateVarRectifier(InputRectificationContainer rectifier);
    }
}
