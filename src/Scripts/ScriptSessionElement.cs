/*
 * Runs a script's parameterless void Run function as a session step. It keeps the raw source text,
 * saves it under "Script", and parses it again each time the step executes.
 */
using System;
using RALNOFEN.Scripting;
using RALNOFEN.Study;
using LightJson;
using Serialization;
using UnityEngine;

namespace Study
{
    public class ScriptSessionElement : SessionElement
    {
        private readonly string script;

        public override string ElementType => SerializationManager.ToSerializationString(SessionElementType.Script);
        
        public ScriptSessionElement(string script)
        {
            this.script = script; // Unlexed, unparsed script!
            // test the script here, so errors pop up on load. This will throw an error if the parse/lex failed.
            ScriptParser.LexAndParseScript(script, new FunctionSignature("Run", typeof(void), Array.Empty<VariableData>()));
        }

        public ScriptSessionElement(JsonObject element) : base(element)
        {
            // The text is stored without parsing, so parse errors in JSON-loaded scripts first
            // appear in ExecuteElement.
            script = (string)element["Script"];
        }

        protected override void _PopulateJSONObject(JsonObject jsonObject)
        {
            jsonObject.Add("Script", script);
        }

        public override void ExecuteElement(bool resuming)
        {
            LogManager.LogScript();
            // The signature must match the constructor's check: Run, void, no parameters.
            Script instance = ScriptParser.LexAndParseScript(script, new FunctionSignature("Run", typeof(void), Array.Empty<VariableData>()));

            // Each run gets a new GlobalRuntimeContext and no arguments. Exceptions are not caught
            // here, so they propagate to the caller.
            instance.ExecuteFunction("Run", new ScriptRuntimeContext(new GlobalRuntimeContext(), instance), Array.Empty<object>());
        }
    }
}
