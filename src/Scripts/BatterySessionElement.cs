/*
 * Runs a named battery as one step of a session and round-trips that name through JSON under the
 * "Battery" key. On execution it logs the start, looks the battery up by name, and hands it with
 * the scene's MenuManager to BatteryManager; CleanupElement logs the finish.
 */
using System;
using RALNOFEN.Study;
using LightJson;
using Serialization;
using UnityEngine;

namespace Study
{
    public class BatterySessionElement : SessionElement
    {
        public readonly string batteryName;

        public override string ElementType => SerializationManager.ToSerializationString(SessionElementType.Battery);

        public BatterySessionElement(string batteryName)
        {
            this.batteryName = batteryName;
        }

        public BatterySessionElement(JsonObject element) : base(element)
        {
            // The key must match the one written in _PopulateJSONObject, or a saved session cannot
            // be reloaded.
            batteryName = element["Battery"].AsString;
        }

        protected override void _PopulateJSONObject(JsonObject jsonObject)
        {
            jsonObject.Add("Battery", batteryName);
        }

        public override void ExecuteElement(bool resuming)
        {
            // The start is logged with BatteryNumber + 1 and false; for example, BatteryNumber 2
            // logs 3. CleanupElement logs the plain number with true.
            LogManager.LogSessionBattery(batteryName, SettingsMenu.BatteryNumber + 1, false);
            var menuManager = UnityEngine.Object.FindObjectOfType<MenuManager>();
            BatteryManager.RunBattery(Serialization.BatterySerialization.GetBattery(batteryName), menuManager);
        }
        public override void CleanupElement()
        {
            LogManager.LogSessionBattery(batteryName, SettingsMenu.BatteryNumber, true);
        }
    }
}
