/*
 * Shows a message with a button, optionally with a time limit, a visible timer, a password or no
 * skipping, and round-trips these settings through JSON. On execution it logs the message and
 * passes itself to BatteryManager.RunBreak with the scene's MenuManager.
 */
using RALNOFEN.Study;
using LightJson;
using Serialization;
using System;
using UnityEngine;

namespace Study
{
    public class MessageSessionElement : SessionElement
    {
        public string message;
        public string buttonText;
        public float timeLimit;
        public bool autoProgress;
        public override string ElementType => SerializationManager.ToSerializationString(SessionElementType.Message);
        public bool showTimer;
        public bool requirePassword;
        public bool preventSkip;

        /// <summary>
        /// timeLimit defaults to 1 when the caller leaves it out.
        /// </summary>
        public MessageSessionElement(string message, string buttonText, bool autoProgress, bool preventSkip = false, float timeLimit = 1, bool showTimer = false, bool requirePassword = false)
        {
            this.message = message;
            this.buttonText = buttonText;
            this.autoProgress = autoProgress;
            this.preventSkip = preventSkip;
            this.timeLimit = timeLimit;
            this.showTimer = showTimer;
            this.requirePassword = requirePassword;
        }

        public MessageSessionElement(JsonObject element) : base(element)
        {
            message = (string)element["Message"];
            buttonText = (string)element["ButtonText"];
            // autoProgress is stored under the key "EnforceTimer", so reading and writing must
            // both use that name.
            autoProgress = (bool)element["EnforceTimer"];
            // TimeLimit is required; it is read as a JSON number and narrowed to float.
            timeLimit = (float)element["TimeLimit"].AsNumber;
            // These three flags are optional in JSON and default to false when their key is
            // absent.
            showTimer = element.ContainsKey("ShowTimer") ? element["ShowTimer"].AsBoolean : false;
            requirePassword = element.ContainsKey("RequirePassword") ? element["RequirePassword"].AsBoolean : false;
            preventSkip = element.ContainsKey("PreventSkip") ? element["PreventSkip"].AsBoolean : false;
        }

        protected override void _PopulateJSONObject(JsonObject jsonObject)
        {
            jsonObject.Add("Message", message);
            jsonObject.Add("ButtonText", buttonText);
            jsonObject.Add("EnforceTimer", autoProgress);
            jsonObject.Add("TimeLimit", timeLimit);
            // Only true flags are written, which matches the reader's defaults: a false flag is
            // saved as a missing key and reads back as false.
            if (showTimer) jsonObject.Add("ShowTimer", showTimer);
            if (requirePassword) jsonObject.Add("RequirePassword", requirePassword);
            if(preventSkip) jsonObject.Add("PreventSkip", preventSkip);
        }

        public override void ExecuteElement(bool resuming)
        {
            LogManager.LogMessage();
            var menuManager = UnityEngine.Object.FindObjectOfType<MenuManager>();
            // The element itself is passed, so RunBreak works from these fields rather than from
            // copies.
            BatteryManager.RunBreak(this, menuManager);
        }
    }
}
