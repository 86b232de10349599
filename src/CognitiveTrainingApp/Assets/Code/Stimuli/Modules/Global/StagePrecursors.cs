// The stage precursors, which decide before a stage whether it runs.
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    /// <summary>
    /// Runs the stage unconditionally. It has no fields, so it always reports valid values and adds
    /// nothing to the rectifier.
    /// </summary>
    [PropertyChoiceTitle ("Always Run", "AlwaysRun")]
    [PropertyChoiceInfo ("The stage always runs.")]
    public class AlwaysRunPrecursor : CommonPropertyGroup, IStagePrecursor
    {
        public bool GetShouldRun (GlobalRuntimeContext globalContext) => true;

        public bool CurrentValuesValid () => true;

        public void UpdateStateVarRectifier (InputRectificationContainer rectifier) { }
    }

    [PropertyChoiceTitle ("String Comparison")]
    [PropertyChoiceInfo ("The stage runs when two values are equal (or differ).")]
    [StringFieldDisplay ("ValueA", "Value A", "")]
    [StringFieldDisplay ("ValueB", "Value B", "")]
    [BoolDisplay ("RunOnEquality", "Run On Equality", true)]
    public class StringComparisonPrecursor : CommonPropertyGroup, IStagePrecursor
    {
        [DisplayInputField ("ValueA")]
        public string ValueA { get; set; }

        [DisplayInputFieldKey ("ValueA")]
        public string ValueAKey { get; set; }

        [DisplayInputField ("ValueB")]
        public string ValueB { get; set; }

        [DisplayInputFieldKey ("ValueB")]
        public string ValueBKey { get; set; }

        [DisplayInputField ("RunOnEquality")]
        public bool RunOnEquality { get; set; }

        /// <summary>
        /// InitializeParameters is called on every check, before the comparison. Whatever it sets
        /// on this group from the context is therefore in place when ValueA and ValueB are read.
        /// </summary>
        public bool GetShouldRun (GlobalRuntimeContext globalContext)
        {
            this.InitializeParameters (globalContext);
            // String == is an ordinal, case-sensitive comparison, and two nulls count as equal.
            // Example: with ValueA "x", ValueB "x" and RunOnEquality false, this is (true ==
            // false), so the stage is skipped; with ValueB "y" it runs.
            return (ValueA == ValueB) == RunOnEquality;
        }

        public bool CurrentValuesValid () => true;

        public void UpdateStateVarRectifier (InputRectificationContainer rectifier)
        {
            this.ExtractVariables (rectifier);
        }
    }
}
