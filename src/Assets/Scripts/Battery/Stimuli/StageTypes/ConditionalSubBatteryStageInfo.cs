/*
 * Describes a stage that runs a named sub-battery when a user script's RunBattery function says
 * so, and it also carries a LoopBattery flag. UpdateStateVarRectifier parses ScriptText into
 * scriptObject and records the script's declared and required variables in the shared rectifier.
 * PrepareScriptContext and ShouldRunBattery use that parsed script, so UpdateStateVarRectifier
 * must run first. CurrentValuesValid parses the text separately, only to check it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.MonoBehaviours;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Values;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using LightJson;
using Serialization;

namespace Stimuli
{
    [PropertyChoiceTitle ("Conditional SubBattery", "ConditionalSubBattery")]
    [PropertyChoiceInfo ("Conditionally run a SubBattery, determined by a script.")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Conditional SubBattery")]
    [StringDropdownDisplay ("BatteryName", "Battery", null, true, "GetBatteriesList", false)]
    [BoolDisplay ("LoopBattery", "Loop Battery Until Test Fails", false)]
    [ScriptFieldDisplay ("Script", "Script", DEFAULT_SCRIPT)]
    public class ConditionalSubBatteryStageInfo : BatteryStageInfo
    {
        [DisplayInputField ("StageLabel")]
        public string StageLabel { get; set; }

        [DisplayInputField ("BatteryName")]
        public string BatteryName { get; set; }

        [DisplayInputField("LoopBattery")]
        public bool LoopBattery { get; set; }

        [DisplayInputField ("Script")]
        public string ScriptText { get; set; }

        /// <summary>
        /// The parsed form of ScriptText. It stays null until UpdateStateVarRectifier runs and is
        /// not refreshed when ScriptText alone changes.
        /// </summary>
        public Script scriptObject;

        /// <summary>
        /// Runs the battery unconditionally. Its name and bool return match the FunctionSignature
        /// used in parsing.
        /// </summary>
        private const string DEFAULT_SCRIPT =
            "//Should the associated battery run?\nbool RunBattery()\n{\n    return true;\n}";

        public override string DisplayStageTypeText => "Conditional SubBattery";

        public override string DisplayText => StageLabel + " (" + BatteryName + ")";

        public override string DisplayName => StageLabel + " (" + BatteryName + ")";

        public override bool IsTestable => true;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => true;

        /// <summary>
        /// Always true; the script's decision is exposed separately through ShouldRunBattery.
        /// </summary>
        public override bool GetShouldRun (GlobalRuntimeContext globalContext)
        {
            return true;
        }

        /// <summary>
        /// Looks the battery up by name on each call. CurrentValuesValid treats a null result as
        /// invalid.
        /// </summary>
        public BatteryInfo GetBattery()
        {
            return BatterySerialization.GetBattery (BatteryName);
        }

        public static List<string> GetBatteriesList() => BatterySerialization.GetBatteryNames().ToList();

        public ScriptRuntimeContext PrepareScriptContext(GlobalRuntimeContext context)
        {
            // Dereferences scriptObject, so the script must already be parsed.
            return scriptObject.PrepareScript(context);
        }

        public bool ShouldRunBattery(ScriptRuntimeContext scriptContext)
        {
            return scriptObject.ExecuteFunction<bool>("RunBattery", scriptContext);
        }

        public override void UpdateStateVarRectifier (InputRectificationContainer rectifier)
        {
            // Declarations are handled first: each declared key leaves unsatisfiedVariables and is
            // added to typeMapping if it is new. Then each dependency joins unsatisfiedVariables
            // and typeMapping in the same way. A key already mapped to a different value type
            // throws KeyMismatchException; for example, a double dependency "score" against an
            // earlier int "score" fails. A matching type keeps the first entry.
            scriptObject = ScriptParser.LexAndParseScript (ScriptText, new FunctionSignature ("RunBattery", typeof (bool)));

            List<KeyInfo> newVariables = scriptObject.GetDeclarations ();

            foreach (KeyInfo newVariable in newVariables) {
                if (rectifier.unsatisfiedVariables.Contains (newVariable.key))
                {
                    rectifier.unsatisfiedVariables.Remove (newVariable.key);
                }
                if (rectifier.typeMapping.ContainsKey (newVariable.key))
                {
                    if (rectifier.typeMapping[newVariable.key].valueType != newVariable.valueType)
                    {
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(
                            newVariable.key,
                            "Script",
                            newVariable.valueType,
                            rectifier.typeMapping[newVariable.key].valueType,
                            "Variable " + newVariable.key + " of type " + newVariable.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[newVariable.key].valueType.Name);
                    }
                }
                else
                {
                    rectifier.typeMapping.Add (newVariable.key, newVariable);
                }
            }

            List<KeyInfo> newDependencies = scriptObject.GetDependencies ();

            foreach (KeyInfo dependency in newDependencies) {
                // The Contains check adds each needed key only once.
                if (!rectifier.unsatisfiedVariables.Contains (dependency.key))
                {
                    rectifier.unsatisfiedVariables.Add (dependency.key);
                }
                if (rectifier.typeMapping.ContainsKey (dependency.key))
                {
                    if (rectifier.typeMapping[dependency.key].valueType != dependency.valueType)
                    {
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(
                            dependency.key,
                            "Script",
                            dependency.valueType,
                            rectifier.typeMapping[dependency.key].valueType,
                            "Variable " + dependency.key + " of type " + dependency.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[dependency.key].valueType.Name);
                    }
                }
                else
                {
                    rectifier.typeMapping.Add (dependency.key, dependency);
                }
            }
        }

        public override bool CurrentValuesValid()
        {
            // Empty text or an unknown battery fails silently. A parse error shows a modal with
            // its line, column and message, then fails. The parse result is discarded, so
            // scriptObject is unchanged.
            if (string.IsNullOrEmpty(ScriptText)) return false;
            if (GetBattery() == null) return false;
            try
            {
                ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature("RunBattery", typeof(bool)));
            }
            catch (ScriptParsingException e)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Parsing Error", string.Format("A parsing error occurred on Line {0}, Column {1}:\n{2}", e.line, e.column, e.Message), null);
                return false;
            }
            return true;
        }
	}
}
