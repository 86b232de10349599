/*
 * Defines a stage that runs a user-written script whose entry point is a parameterless void Run().
 * UpdateStateVarRectifier parses ScriptText into scriptObject and records the variables the script
 * declares and the ones it depends on. Execute then prepares the parsed script against the runtime
 * context and calls Run. CurrentValuesValid parses the text separately, only to report syntax
 * errors.
 */
using System.Collections.Generic;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyChoiceTitle("Script", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Execute a script.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Script")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// Within this class scriptObject is assigned only in UpdateStateVarRectifier, so Execute
        /// needs that method to have run first.
        /// </summary>
        public Script scriptObject;

        [DisplayInputField("StageLabel")]
        public string StageLabel
        {
            get;
            set;
        }

        [DisplayInputField("Script")]
        public string ScriptText
        {
            get;
            set;
        }

        /// <summary>
        /// Used as the editor's starting text: an empty Run() body holding a single comment line.
        /// </summary>
        private const string DEFAULT_SCRIPT = "void Run()\n{\n    //Custom Script\n}";

        public override string DisplayStageTypeText
        { get { return "Script"; } }

        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        /// <summary>
        /// The stage can be neither tested nor visualized, but it is edited with the standard
        /// editor.
        /// </summary>
        public override bool IsTestable
        {
            get
            {
                return false;
            }
        }

        public override bool IsVisualizable
        {
            get
            {
                return false;
            }
        }

        public override bool UsesStandardEditor
        {
            get
            {
                return true;
            }
        }

        public void Execute(GlobalRuntimeContext context)
        {
            // PrepareScript builds a script-level context from the global one, and Run is then
            // invoked by name within that context.
            ScriptRuntimeContext runtimeContext = scriptObject.PrepareScript(context);

            scriptObject.ExecuteFunction("Run", runtimeContext);
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            /** Parse the script into its expression tree **/
            scriptObject = ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature("Run", typeof(void), new VariableData[] { }));
            /** Get declarations - find any objects that we should generate a variable for (i.e. any identifiers that are variable assigned) **/
            foreach (KeyInfo info in scriptObject.GetDeclarations())
            {
                // A variable the script declares no longer counts as unsatisfied, so a declaration
                // removes its key from unsatisfiedVariables.
                if (rectifier.unsatisfiedVariables.Contains(info.key))
                {
                    rectifier.unsatisfiedVariables.Remove(info.key);
                }
                // The first stage to register a key fixes its type. A later declaration with
                // another value type, such as int where float was recorded, throws
                // KeyMismatchException instead of overwriting the entry.
                if (rectifier.typeMapping.ContainsKey(info.key))
                {
                    if (info.valueType != rectifier.typeMapping[info.key].valueType)
                    {
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(info.key, "Script", info.valueType, rectifier.typeMapping[info.key].valueType, "Variable " + info.key + " of type " + info.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[info.key].valueType.Name);
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(info.key, info);
                }
            }
            /** Get Dependencies **/
            foreach (KeyInfo info in scriptObject.GetDependencies())
            {
                // Each dependency is marked unsatisfied. Because dependencies are handled after
                // declarations, a key the script both declares and reads ends up unsatisfied.
                if (!rectifier.unsatisfiedVariables.Contains(info.key))
                {
                    rectifier.unsatisfiedVariables.Add(info.key);
                }
                // Dependencies are type-checked against typeMapping the same way as declarations,
                // and unknown keys are registered with the script's type.
                if (rectifier.typeMapping.ContainsKey(info.key))
                {
                    if (info.valueType != rectifier.typeMapping[info.key].valueType)
                    {
                        throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(info.key, "Script", info.valueType, rectifier.typeMapping[info.key].valueType, "Variable " + info.key + " of type " + info.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[info.key].valueType.Name);
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(info.key, info);
                }
            }
        }

        public override bool CurrentValuesValid()
        {
            // Empty or null script text fails at once, without parsing.
            if (string.IsNullOrEmpty(ScriptText))
            {
                return false;
            }
            try
            {
                // The parse result is discarded, and scriptObject is not changed here; only the
                // exception matters.
                ScriptParser.LexAndParseScript(ScriptText, new FunctionSignature("Run", typeof(void), new VariableData[] { }));
            }
            catch (ScriptParsingException ex)
            {
                // Shows the parser's line, column and message in an info dialog before reporting
                // the values as invalid.
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Info, "Parsing Error", string.Format("A parsing error occurred on Line {0}, Column {1}:\n{2}", ex.line, ex.column, ex.Message));

                return false;
            }
            return true;
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            // A script stage has no run condition of its own and always runs.
            return true;
        }
    }
}
