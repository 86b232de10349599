/*
 * Session-ending elements for a study protocol: each can be built directly or from a JSON object,
 * and writes its settings back under the same keys. When executed, each logs the end, sets a
 * lockout release time, clears the logs, advances the session counter, resets the element counter,
 * clears the in-progress flag and asks the scene's MenuManager to lock down with the stored
 * message. The scripted variant gets its lockout minutes from a script's Run function and uses a
 * fixed fallback if that throws.
 */
using RALNOFEN.Study;
using LightJson;
using Serialization;
using System;
using UnityEngine;
using RALNOFEN.Scripting;

namespace Study
{
    public class EndSessionElement : SessionElement
    {
        private readonly string message;
        private readonly int lockoutMinutes;
        private readonly bool showQuitButton;

        public override string ElementType => SerializationManager.ToSerializationString(SessionElementType.End);

        /// <summary>
        /// With the default of 0 minutes, the release time is the moment of execution.
        /// </summary>
        public EndSessionElement(string message, int lockoutMinutes = 0, bool showQuitButton = false)
        {
            this.message = message;
            this.lockoutMinutes = lockoutMinutes;
            this.showQuitButton = showQuitButton;
        }

        public EndSessionElement(JsonObject element) : base(element)
        {
            message = (string)element["Instructions"];
            lockoutMinutes = (int)element["Lockout"];
            // ShowQuitButton is optional in JSON; a missing key yields false, matching the
            // constructor default.
            showQuitButton = element.ContainsKey("ShowQuitButton") && (bool)element["ShowQuitButton"];
        }

        protected override void _PopulateJSONObject(JsonObject jsonObject)
        {
            jsonObject.Add("Instructions", message);
            jsonObject.Add("Lockout", lockoutMinutes);
            jsonObject.Add("ShowQuitButton", showQuitButton);
        }

        public override void ExecuteElement(bool resuming)
        {
            LogManager.LogEnd();
            // Example: lockoutMinutes 90 gives TimeSpan(0, 90, 0), so release is 1 hour 30 minutes
            // after now.
            RALNOFENScience.LockoutRelease = DateTime.Now + new TimeSpan(0, lockoutMinutes, 0);

            // LogEnd is called before the logs are cleared.
            LogManager.ClearAllLogs();
            // The next session starts at element 0 under the incremented session number.
            ProtocolManager.SessionNumber++;
            ProtocolManager.ElementNumber = 0;
            ProtocolManager.SessionInProgress = false;
            // FindObjectOfType returns null when no active MenuManager exists, so this call needs
            // one in the scene.
            UnityEngine.Object.FindObjectOfType<MenuManager>().InitiateLockdown(message, showQuitButton);
        }
    }

    public class ScriptedEndSessionElement : SessionElement
    {
        private readonly string message;
        private readonly string endScript;
        private readonly int fallbackLockoutMinutes;
        private readonly bool showQuitButton;

        public override string ElementType => SerializationManager.ToSerializationString(SessionElementType.ScriptedEnd);

        /// <summary>
        /// This constructor parses the script eagerly and lets a parse failure propagate, while the
        /// JSON constructor only stores the text, so its errors surface at execution and fall back
        /// there.
        /// </summary>
        public ScriptedEndSessionElement(string message, string endScript, int fallbackLockoutMinutes, bool showQuitButton = false)
        {
            this.message = message;
            this.endScript = endScript;
            this.fallbackLockoutMinutes = fallbackLockoutMinutes;
            this.showQuitButton = showQuitButton;
            // Test the script here to report on errors on load. This will throw an error if the parse/lex fails.
            ScriptParser.LexAndParseScript(endScript, new FunctionSignature("Run", typeof(int), Array.Empty<VariableData>()));
        }

        public ScriptedEndSessionElement(JsonObject element) : base(element)
        {
            message = (string)element["Instructions"];
            endScript = (string)element["EndScript"];
            fallbackLockoutMinutes = (int)element["FallbackLockout"];
            showQuitButton = element.ContainsKey("ShowQuitButton") && (bool)element["ShowQuitButton"];
        }

        protected override void _PopulateJSONObject(JsonObject jsonObject)
        {
            jsonObject.Add("Instructions", message);
            jsonObject.Add("EndScript", endScript);
            jsonObject.Add("FallbackLockout", fallbackLockoutMinutes);
            jsonObject.Add("ShowQuitButton", showQuitButton);
        }

        public override void ExecuteElement(bool resuming)
        {
            LogManager.LogEnd();

            int lockoutMinutes;

            try
            {
                Script instance = ScriptParser.LexAndParseScript(endScript, new FunctionSignature("Run", typeof(int), Array.Empty<VariableData>()));
                // Run takes no parameters and must return int; a new GlobalRuntimeContext is
                // created for every execution.
                lockoutMinutes = instance.ExecuteFunction<int>("Run", new ScriptRuntimeContext(new GlobalRuntimeContext(), instance));
            }
            catch (ScriptRuntimeException ex)
            {
                lockoutMinutes = fallbackLockoutMinutes;
                Debug.LogError($"Runtime Error: \"Run\" failed with error: {ex.Message}.");
            }
            catch (Exception ex)
            {
                lockoutMinutes = fallbackLockoutMinutes;
                Debug.LogError($"Error: \"Run\" failed with error: {ex.Message}.");
            }

            RALNOFENScience.LockoutRelease = DateTime.Now + new TimeSpan(0, lockoutMinutes, 0);

            LogManager.ClearAllLogs();
            ProtocolManager.SessionNumber++;
            ProtocolManager.ElementNumber = 0;
            ProtocolManager.SessionInProgress = false;
            UnityEngine.Object.FindObjectOfType<MenuManager>().InitiateLockdown(message, showQuitButton);
        }
    }

}
