// Working replacement of the RALNOFEN tools library: the device-wide settings, kept in the engine's PlayerPrefs.
using UnityEngine;

namespace RALNOFEN.Settings
{
    public static class BaseSettingsMenu
    {
        private const string Prefix = "Setting.";

        public static int GetSettingInt(string name, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(Prefix + name, defaultValue);
        }

        public static void SetSettingInt(string name, int value)
        {
            PlayerPrefs.SetInt(Prefix + name, value);
            PlayerPrefs.Save();
        }

        public static bool GetSettingBool(string name, bool defaultValue = false)
        {
            return GetSettingInt(name, defaultValue ? 1 : 0) != 0;
        }

        public static void SetSettingBool(string name, bool value)
        {
            SetSettingInt(name, value ? 1 : 0);
        }
    }
}
