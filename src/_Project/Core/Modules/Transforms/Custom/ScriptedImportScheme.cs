/*
 * Lets a user script choose the import file paths. Initialize parses the script against three
 * required function signatures, prepares its runtime context and runs its Initialize function. At
 * each NextTrial phase the script's NextTrial runs, then GetFilepath is called for target and for
 * standard, and both results are cached. The interface's GetFilepath only returns these cached
 * strings, so it returns null before the first NextTrial phase. UpdateStateVarRectifier parses the
 * script separately to merge its declared and required variables into the shared rectifier.
 */
using System;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli.Custom
{
	[PropertyChoiceInfo("Scripts govern the selection of stimulus files.\n" +
						"Initialize will be called before running the task.\n" +
						"Between each trial, NextTrial will be called, " +
						"followed by GetFilepath(true) and GetFilepath(false), to cache the result.")]
	[ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
	[PropertyChoiceTitle("Scripted", "", ChoiceRenderingModifier.None)]
	public class ScriptedImportScheme : StimulusPropertyGroup, IImportScheme, IBescriptedPropertyGroup
	{
		private const string DEFAULT_SCRIPT =
@"//Initialize the Scripted Import Stimulus
void Initialize() { }

//Notification that we are generating a new trial
void NextTrial() { }

//Determine file to load
string GetFilepath(bool target)
{
    if (target)
    {
        return ""TargetTest.wav"";
    }
    else
    {
        return ""ExampleTest.wav"";
    }
}";
		[DisplayInputField("Script")]
		public string Script { get; set; }

		/// <summary>
		/// Other phases are ignored; this relies on Initialize having set scriptObject and context
		/// first.
		/// </summary>
		public override void InitiatePhase(GenerationPhase phase)
		{
			if (phase == GenerationPhase.NextTrial)
			{
				scriptObject.ExecuteFunction("NextTrial", context);
				// The script's GetFilepath runs once per flag per trial here, so repeated reads
				// during a trial return the same paths.
				cachedTarget = scriptObject.ExecuteFunction<string>("GetFilepath", context, true);
				cachedStandard = scriptObject.ExecuteFunction<string>("GetFilepath", context, false);
			}
		}

		#region BescriptedGroup

		int IBescriptedPropertyGroup.InitPriority => 2;
		private Script scriptObject;
		private ScriptRuntimeContext context;

		void IBescriptedPropertyGroup.Initialize(GlobalRuntimeContext globalContext)
		{
			// Parsing requires these signatures: Initialize and NextTrial returning void, and
			// GetFilepath taking a bool named target and returning string.
			scriptObject = ScriptParser.LexAndParseScript(Script,
															new FunctionSignature("Initialize", typeof(void)),
															new FunctionSignature("NextTrial", typeof(void)),
															new FunctionSignature("GetFilepath", typeof(string),
																  new VariableData("target", typeof(bool))
															));
			context = scriptObject.PrepareScript(globalContext);
			scriptObject.ExecuteFunction("Initialize", context);
		}

		void IBescriptedPropertyGroup.UpdateStateVarRectifier(
			InputRectificationContainer rectifier)
		{
			// Parses into a temporary object so the variable checks do not replace the running
			// script or its context.
			var tempScriptObject = ScriptParser.LexAndParseScript(Script,
															new FunctionSignature("Initialize", typeof(void)),
															new FunctionSignature("NextTrial", typeof(void)),
															new FunctionSignature("GetFilepath", typeof(string),
																				  new VariableData("target", typeof(bool))
															));

			// A declaration clears any pending requirement for its key and registers its type; a
			// key already registered with a different type throws KeyMismatchException.
			foreach (var keyInfo in tempScriptObject.GetDeclarations())
			{
				if (rectifier.unsatisfiedVariables.Contains(keyInfo.key))
				{
					rectifier.unsatisfiedVariables.Remove(keyInfo.key);
				}

				if (rectifier.typeMapping.ContainsKey(keyInfo.key))
				{
					if (keyInfo.valueType != rectifier.typeMapping[keyInfo.key].valueType)
					{
						throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(keyInfo.key, "Script", keyInfo.valueType,
																   rectifier.typeMapping[keyInfo.key].valueType,
																   $"Variable {keyInfo.key} of type {keyInfo.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[keyInfo.key].valueType.Name}");
					}
				}
				else
				{
					rectifier.typeMapping.Add(keyInfo.key, keyInfo);
				}
			}

			// Each dependency is added to the unsatisfied set if not already there, and its type
			// is checked or registered in the same way as for declarations.
			foreach (var keyInfo in tempScriptObject.GetDependencies())
			{
				if (!rectifier.unsatisfiedVariables.Contains(keyInfo.key))
				{
					rectifier.unsatisfiedVariables.Add(keyInfo.key);
				}

				if (rectifier.typeMapping.ContainsKey(keyInfo.key))
				{
					if (keyInfo.valueType != rectifier.typeMapping[keyInfo.key].valueType)
					{
						throw new RALNOFEN.Parameters.Exceptions.KeyMismatchException(keyInfo.key, "Script", keyInfo.valueType,
																   rectifier.typeMapping[keyInfo.key].valueType,
																   $"Variable {keyInfo.key} of type {keyInfo.valueType.Name} mismatched existing variable of type {rectifier.typeMapping[keyInfo.key].valueType.Name}");
					}
				}
				else
				{
					rectifier.typeMapping.Add(keyInfo.key, keyInfo);
				}
			}
		}

		#endregion

		private string cachedTarget;
		private string cachedStandard;

		string IImportScheme.GetFilepath(bool target)
		{
			return target ? cachedTarget : cachedStandard;
		}
	}
}
