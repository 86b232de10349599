// The run counters that the batteries and logs read (kept in the user's PlayerData), and the safety limit.
using RALNOFEN.Settings;
using RALNOFEN.Users;

public static class SettingsMenu
{
    private static class Keys
    {
        public const string BatteryNumber = "BatteryNumber";
        public const string RunNumber     = "RunNumber";
        public const string SafetyLimit   = "SafetyLimit";
    }

    // Number of the battery run by the current user; the logs of a battery carry it
    public static int BatteryNumber
    {
        get => PlayerData.GetInt(Keys.BatteryNumber, 0);
        set => PlayerData.SetInt(Keys.BatteryNumber, value);
    }

    // Number of the stage run in the current battery (-1 before the first)
    public static int RunNumber
    {
        get => PlayerData.GetInt(Keys.RunNumber, -1);
        set => PlayerData.SetInt(Keys.RunNumber, value);
    }

    // Whether rendered stimuli are held under the safe level: a device-wide setting
    public static bool SatefyLimit
    {
        get => BaseSettingsMenu.GetSettingBool(Keys.SafetyLimit, true);
        set => BaseSettingsMenu.SetSettingBool(Keys.SafetyLimit, value);
    }
}
