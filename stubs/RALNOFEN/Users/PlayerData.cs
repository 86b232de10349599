// Working replacement of the RALNOFEN tools library: per-user and global data kept as JSON files in the data folder.
using System.Collections.Generic;
using System.IO;
using System.Text;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.IO;

namespace RALNOFEN.Users
{
    // One store of keyed values, read from and written to a JSON file.
    public class UserData
    {
        // The name the user was given, kept in their file, whose name holds only the characters a file name may
        public const string NameKey = "UserName";

        private JsonObject data;

        public UserData(string name, string filePath)
        {
            Name = name;
            FilePath = filePath;
            Load();
        }

        public string Name { get; }

        public string FilePath { get; }

        public void Load()
        {
            data = null;
            if (File.Exists(FilePath))
            {
                JsonValue read = JsonValue.Parse(File.ReadAllText(FilePath));
                if (read.IsJsonObject)
                {
                    data = read.AsJsonObject;
                }
            }
            data = data ?? new JsonObject();
        }

        public void Save()
        {
            data[NameKey] = Name;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, data.ToString(true));
        }

        public bool HasKey(string key)
        {
            return data.ContainsKey(key);
        }

        public JsonValue GetJsonValue(string key)
        {
            return data.ContainsKey(key) ? data[key] : JsonValue.Null;
        }

        public void SetJsonValue(string key, JsonValue value)
        {
            data[key] = value;
            Save();
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            JsonValue value = GetJsonValue(key);
            return value.IsNumber ? (int)value.AsNumber : defaultValue;
        }

        public void SetInt(string key, int value)
        {
            SetJsonValue(key, value);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            JsonValue value = GetJsonValue(key);
            return value.IsBoolean ? value.AsBoolean : defaultValue;
        }

        public void SetBool(string key, bool value)
        {
            SetJsonValue(key, value);
        }

        public string GetString(string key, string defaultValue = "")
        {
            JsonValue value = GetJsonValue(key);
            return value.IsString ? value.AsString : defaultValue;
        }

        public void SetString(string key, string value)
        {
            SetJsonValue(key, value);
        }
    }

    // What is needed to upload one user's logs.
    public class MigrationData
    {
        public string userName;
        public string organization;
        public string study;
    }

    // The current user's data and the data shared by all users, under <data folder>/Users.
    public static class PlayerData
    {
        private const string UsersDirectory = "Users";
        private const string GlobalFileName = "_global";
        private const string CurrentUserKey = "CurrentUser";
        private const string DefaultUserName = "Default";

        private static UserData globalData;
        private static UserData currentData;

        public static UserData GlobalData
        {
            get
            {
                if (globalData == null || globalData.FilePath != PathForUser(GlobalFileName))
                {
                    globalData = new UserData(GlobalFileName, PathForUser(GlobalFileName));
                }
                return globalData;
            }
        }

        public static UserData CurrentData
        {
            get
            {
                string name = UserName;
                if (currentData == null || currentData.Name != name || currentData.FilePath != PathForUser(name))
                {
                    currentData = new UserData(name, PathForUser(name));
                }
                return currentData;
            }
        }

        public static string UserName
        {
            get { return GlobalData.GetString(CurrentUserKey, DefaultUserName); }
            set
            {
                CurrentData.Save();
                GlobalData.SetString(CurrentUserKey, string.IsNullOrWhiteSpace(value) ? DefaultUserName : value.Trim());
            }
        }

        // The user name as it may appear in log file names and records.
        public static string LoggingName
        {
            get { return SafeName(UserName); }
        }

        public static bool HasKey(string key) => CurrentData.HasKey(key);
        public static JsonValue GetJsonValue(string key) => CurrentData.GetJsonValue(key);
        public static void SetJsonValue(string key, JsonValue value) => CurrentData.SetJsonValue(key, value);
        public static int GetInt(string key, int defaultValue = 0) => CurrentData.GetInt(key, defaultValue);
        public static void SetInt(string key, int value) => CurrentData.SetInt(key, value);
        public static bool GetBool(string key, bool defaultValue = false) => CurrentData.GetBool(key, defaultValue);
        public static void SetBool(string key, bool value) => CurrentData.SetBool(key, value);
        public static string GetString(string key, string defaultValue = "") => CurrentData.GetString(key, defaultValue);
        public static void SetString(string key, string value) => CurrentData.SetString(key, value);

        public static void Save()
        {
            CurrentData.Save();
            GlobalData.Save();
        }

        // One entry per known user whose push flag is on, with the organization and study stored for that user.
        public static MigrationData[] GetMigrationData(string pushKey, string organizationKey, string studyKey)
        {
            List<MigrationData> result = new List<MigrationData>();
            string directory = DataManagement.PathForDataDirectory(UsersDirectory);
            foreach (string file in Directory.GetFiles(directory, "*.json"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (name == GlobalFileName)
                {
                    continue;
                }
                UserData user = new UserData(name, file);
                if (user.GetBool(pushKey, true))
                {
                    result.Add(new MigrationData
                    {
                        userName = name,
                        organization = user.GetString(organizationKey, ""),
                        study = user.GetString(studyKey, "")
                    });
                }
            }
            return result.ToArray();
        }

        private static string PathForUser(string name)
        {
            return Path.Combine(DataManagement.PathForDataDirectory(UsersDirectory), SafeName(name) + ".json");
        }

        private static string SafeName(string name)
        {
            StringBuilder safe = new StringBuilder();
            foreach (char c in name)
            {
                safe.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
            }
            return safe.ToString();
        }
    }
}
