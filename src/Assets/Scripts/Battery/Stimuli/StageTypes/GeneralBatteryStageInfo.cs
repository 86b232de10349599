// The common base of the plain battery stages (stage label and stage precursor).
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    public abstract class GeneralBatteryStageInfo : BatteryStageInfo
    {
        [DisplayInputField ("StageLabel")]
        public string StageLabel { get; set; }

        /// <summary>
        /// Only these two precursor types can be chosen. With none set, the stage always runs and
        /// its values always count as valid, as the null checks in GetShouldRun and
        /// CurrentValuesValid show.
        /// </summary>
        [AppendSelection (typeof (AlwaysRunPrecursor), typeof (StringComparisonPrecursor))]
        public IStagePrecursor StagePrecursor { get; set; }

        public void InitializeParameters (GlobalRuntimeContext globalContext)
        {
            PropertyGroupExtensions.InitializeParameters (this, globalContext);
        }

        /// <summary>
        /// Stages are testable by default; IncrementProgressStageInfo and
        /// PodInitializationStageInfo switch it off.
        /// </summary>
        public override bool IsTestable => true;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => true;

        /// <summary>
        /// The stage's own variables go to the rectifier before the precursor's, and a missing
        /// precursor adds none.
        /// </summary>
        public override void UpdateStateVarRectifier (InputRectificationContainer rectifier)
        {
            this.ExtractVariables (rectifier);
            StagePrecursor?.UpdateStateVarRectifier (rectifier);
        }

        public override bool GetShouldRun (GlobalRuntimeContext globalContext)
        {
            return StagePrecursor?.GetShouldRun (globalContext) ?? true;
        }

        public override bool CurrentValuesValid ()
        {
            return StagePrecursor?.CurrentValuesValid () ?? true;
        }
    }
}
