// Working replacement of the RALNOFEN tools library: study protocols whose sessions run their elements in order.
using System;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Users;

namespace RALNOFEN.Study
{
    // One step of a study session; the program's element kinds derive from it. Its JSON form is an object holding
    // "Type" and the element's own fields.
    public abstract class SessionElement
    {
        protected SessionElement()
        {
        }

        protected SessionElement(JsonObject element)
        {
        }

        public abstract string ElementType { get; }

        protected abstract void _PopulateJSONObject(JsonObject jsonObject);

        public abstract void ExecuteElement(bool resuming);

        public virtual void CleanupElement()
        {
        }

        public JsonObject ToJSONObject()
        {
            JsonObject jsonObject = new JsonObject { { "Type", ElementType } };
            _PopulateJSONObject(jsonObject);
            return jsonObject;
        }
    }

    // Runs the sessions of the current user's protocol. The protocol set is the JSON file
    // <data folder>/Protocols/<ProtocolSet>.json:
    //   { "Version": n, "Protocols": { "<key>": { "Name": "...", "Sessions": [ [ element, ... ], ... ] } } }
    // The user's protocol key, session number, element number and whether a session is under way are kept in PlayerData.
    public static class ProtocolManager
    {
        public delegate void ProtocolMigration(ref JsonObject protocols);

        private const string ProtocolSetKey = "ProtocolSet";
        private const string ProtocolKeyKey = "ProtocolKey";
        private const string SessionNumberKey = "SessionNumber";
        private const string ElementNumberKey = "ElementNumber";
        private const string SessionInProgressKey = "SessionInProgress";
        private const string ScriptElementType = "Script";

        private static Action customSessionElementCleanup;
        private static Action<bool> sessionElementCleanup;
        private static Func<JsonObject, SessionElement> parseSessionElement;
        private static ProtocolMigration migrateProtocols;

        private static JsonObject protocol;
        private static string protocolFile;

        public static SessionElement CurrentElement { get; private set; }

        public static void RegisterSpecializers(Action customSessionElementCleanup, Action<bool> sessionElementCleanup,
            Func<JsonObject, SessionElement> parseSessionElement, ProtocolMigration migrateProtocols)
        {
            ProtocolManager.customSessionElementCleanup = customSessionElementCleanup;
            ProtocolManager.sessionElementCleanup = sessionElementCleanup;
            ProtocolManager.parseSessionElement = parseSessionElement;
            ProtocolManager.migrateProtocols = migrateProtocols;
            protocol = null;
        }

        // The whole protocol set of the current user, read from its file on first use (empty when there is none).
        public static JsonObject Protocol
        {
            get
            {
                string file = DataManagement.PathForDataFile("Protocols", FilePath.SanitizeForFilename(PlayerData.GetString(ProtocolSetKey, "Default")) + ".json");
                if (protocol == null || file != protocolFile)
                {
                    protocolFile = file;
                    JsonObject read = new JsonObject { { "Version", 1 }, { "Protocols", new JsonObject() } };
                    FileReader.ReadJsonFile(file, data => read = data);
                    migrateProtocols?.Invoke(ref read);
                    protocol = read;
                }
                return protocol;
            }
        }

        public static int SessionNumber
        {
            get { return PlayerData.GetInt(SessionNumberKey, 0); }
            set { PlayerData.SetInt(SessionNumberKey, value); }
        }

        public static int ElementNumber
        {
            get { return PlayerData.GetInt(ElementNumberKey, 0); }
            set { PlayerData.SetInt(ElementNumberKey, value); }
        }

        public static bool SessionInProgress
        {
            get { return PlayerData.GetBool(SessionInProgressKey, false); }
            set { PlayerData.SetBool(SessionInProgressKey, value); }
        }

        public static string GetProtocolName(string protocolKey)
        {
            return Child(Child(Protocol["Protocols"], protocolKey), "Name").AsString ?? "";
        }

        // The elements of one session of the user's protocol (null when it has no such session).
        public static JsonArray GetSession(int sessionNumber)
        {
            JsonValue sessions = Child(Child(Protocol["Protocols"], PlayerData.GetString(ProtocolKeyKey, "1")), "Sessions");
            if (!sessions.IsJsonArray || sessionNumber < 0 || sessionNumber >= sessions.AsJsonArray.Count)
            {
                return null;
            }
            return sessions[sessionNumber].AsJsonArray;
        }

        private static JsonValue Child(JsonValue value, string key)
        {
            return value.IsJsonObject ? value.AsJsonObject[key] : JsonValue.Null;
        }

        // Resuming runs the element the session stands at (the first one when no session is under way: the session
        // starts); otherwise the element under way is finished and the session moves on to the next. With no session
        // under way there is nothing to move on (a battery run outside a session ends here). An element that cannot be
        // read is reported and passed over; a script element runs at once and the session moves on. A session that runs
        // out of elements ends.
        public static void ExecuteNextElement(bool resuming)
        {
            if (!SessionInProgress)
            {
                if (!resuming)
                {
                    return;
                }
                ElementNumber = 0;
            }
            else if (!resuming)
            {
                CurrentElement?.CleanupElement();
                customSessionElementCleanup?.Invoke();
                ElementNumber++;
            }
            CurrentElement = null;
            sessionElementCleanup?.Invoke(resuming);

            JsonArray session = GetSession(SessionNumber);
            if (session == null || ElementNumber >= session.Count)
            {
                SessionInProgress = false;
                return;
            }

            SessionInProgress = true;
            SessionElement element = null;
            try
            {
                element = parseSessionElement(session[ElementNumber].AsJsonObject);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"Session {SessionNumber} element {ElementNumber} cannot be read: {e.Message}");
            }
            if (element == null)
            {
                ExecuteNextElement(false);
                return;
            }

            CurrentElement = element;
            PlayerData.Save();
            element.ExecuteElement(resuming);
            if (element.ElementType == ScriptElementType && CurrentElement == element)
            {
                ExecuteNextElement(false);
            }
        }
    }
}
