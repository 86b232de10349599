/*
 * Hooks this app's session behavior into ProtocolManager by registering four handlers. The first
 * is a cleanup that resets SettingsMenu.RunNumber. The second is a per-element cleanup that clears
 * task logs. The third is a parser that maps a session element's "Type" field to a concrete
 * SessionElement. The fourth is a protocol migration hook. ProtocolManager can only call them
 * after InitializeProtocolManager has run.
 */
using System;
using RALNOFEN.Audio;

using RALNOFEN.IO;
using Stimuli.Pod;
using RALNOFEN.Study;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;

using RALNOFEN.Users;
using LightJson;
using Serialization;

namespace Study
{
    public static class CustomProtocolManager
    {
        public static void InitializeProtocolManager()
        {
            ProtocolManager.RegisterSpecializers(CustomSessionElementCleanup, CleanUpSessionElement, ParseSessionElement, MigrateProtocols);
        }

        #region SessionElement

        private static void CustomSessionElementCleanup()
        {
            SettingsMenu.RunNumber = -1;
        }
        
        /// <summary>
        /// Task logs are cleared in both cases. RunNumber is reset to -1 only when the session is
        /// not resuming.
        /// </summary>
        private static void CleanUpSessionElement(bool resuming)
        {
            LogManager.ClearTaskLogs();

            if (!resuming)
            {
                SettingsMenu.RunNumber = -1;
            }
        }

        /// <summary>
        /// The "Type" string is read and mapped to one of five element kinds. Any other kind is
        /// logged as an error and produces null.
        /// </summary>
        private static SessionElement ParseSessionElement(JsonObject element)
        {
            var type = SerializationManager.ParseSessionElementType((string)element["Type"]);

            switch (type)
            {
                case SessionElementType.Battery: return new BatterySessionElement(element);
                case SessionElementType.Script: return new ScriptSessionElement(element);
                case SessionElementType.Message: return new MessageSessionElement(element);
                case SessionElementType.End: return new EndSessionElement(element);
                case SessionElementType.ScriptedEnd: return new ScriptedEndSessionElement(element);
                default:
                    UnityEngine.Debug.LogError($"Unexpected SessionElementType: {type}");
                    return null;
            }
        }

        #endregion

        private static void MigrateProtocols(ref JsonObject protocols)
        {
            var version = (int) protocols["Version"];

            // Note: If there every needs to be any migration to ProtocolManager.Protocol data, then that will be where to put it!
        }
    }
}
