/*
 * Gives typed access to study, protocol, session and lockout values stored under fixed keys. The
 * static properties read and write PlayerData. The UserData extension methods read the same keys
 * from one profile. Some defaults differ between the two paths: ProtocolKey defaults to "1" only
 * on PlayerData, and SessionCount defaults to int.MaxValue there but to 0 on a profile.
 */
using LightJson;
using System;
using RALNOFEN.Users;
using RALNOFEN.IO;

namespace Study
{
    public static class RALNOFENScience
    {
        #region Player Data Helpers

        /// <summary>
        /// Both the properties and the extensions look data up by these strings, so changing one
        /// changes which stored value is read. The session number key is a literal "SessionNumber"
        /// that is not listed here.
        /// </summary>
        public static class Keys
        {
            public const string StudyName      = "StudyName";
            public const string LockoutRelease = "Lockout";
            public const string SessionCount   = "SessionCount";
            public const string ProtocolSet    = "ProtocolSet";
            public const string ProtocolKey    = "ProtocolKey";
            public const string AllDownloaded  = "AllDownloaded";
            public const string PushLogs       = "PushLogs";
            public const string Organization   = "Organization";
            public const string Study          = "Study";
        }

        public static string StudyName
        {
            get => PlayerData.GetString(Keys.StudyName);
            set => PlayerData.SetString(Keys.StudyName, value);
        }

        public static string ProtocolSet
        {
            get => PlayerData.GetString(Keys.ProtocolSet);
            set => PlayerData.SetString(Keys.ProtocolSet, value);
        }

        public static string ProtocolKey
        {
            get => PlayerData.GetString(Keys.ProtocolKey, "1");
            set => PlayerData.SetString(Keys.ProtocolKey, value);
        }

        /// <summary>
        /// The name is looked up through ProtocolManager from the current ProtocolKey on every
        /// read.
        /// </summary>
        public static string ProtocolName => global::RALNOFEN.Study.ProtocolManager.GetProtocolName(ProtocolKey);

        public static bool AllDownloaded
        {
            get => PlayerData.GetBool(Keys.AllDownloaded);
            set => PlayerData.SetBool(Keys.AllDownloaded, value);
        }

        public static DateTime LockoutRelease
        {
            // A missing value, or one that AsDateTime cannot read, yields null and falls back to
            // DateTime.Now.
            get => PlayerData.GetJsonValue(Keys.LockoutRelease).AsDateTime ?? DateTime.Now;
            set => PlayerData.SetJsonValue(Keys.LockoutRelease, value);
        }

        public static int SessionNumber
        {
            get => PlayerData.GetInt("SessionNumber", 0);
            set => PlayerData.SetInt("SessionNumber", value);
        }
	    
        public static int SessionCount
        {
            // An unset count reads as int.MaxValue.
            get => PlayerData.GetInt(Keys.SessionCount, int.MaxValue);
            set => PlayerData.SetInt(Keys.SessionCount, value);
        }

        public static bool PushLogs
        {
            // An unset value reads as true.
            get => PlayerData.GetBool(Keys.PushLogs, true);
            set => PlayerData.SetBool(Keys.PushLogs, value);
        }

        public static string Study
        {
            // Study and Organization each fall back to a fixed string when unset.
            get => PlayerData.GetString(Keys.Study, "default");
            set => PlayerData.SetString(Keys.Study, value);
        }

        public static string Organization
        {
            get => PlayerData.GetString(Keys.Organization, "calvetra");
            set => PlayerData.SetString(Keys.Organization, value);
        }

        #endregion
	    
        #region Profile Data Helpers

        /**
         * getters and setters that use to be exclusivly in the PlayerData class...
         * Implimented these here to reduce clustering in the player data class.
         */
  
      public static string GetStudyName(this UserData userData) => userData.GetString(Keys.StudyName);
      public static void SetStudyName(this UserData userData, string studyName) => userData.SetString(Keys.StudyName, studyName);

	public static string GetProtocolSet(this UserData userData) => userData.GetString(Keys.ProtocolSet);
	public static void SetProtocolSet(this UserData userData, string protocolSet) => userData.SetString(Keys.ProtocolSet, protocolSet);

	/// <summary>
	/// Unlike the ProtocolKey property, this has no "1" default.
	/// </summary>
	public static string GetProtocolKey(this UserData userData) => userData.GetString(Keys.ProtocolKey);
	public static void SetProtocolKey(this UserData userData, string protocolKey) => userData.SetString(Keys.ProtocolKey, protocolKey);

	/// <summary>
	/// Profiles have a getter only. AllDownloaded is written through the static property.
	/// </summary>
	public static bool GetAllDownloaded(this UserData userData) => userData.GetBool(Keys.AllDownloaded);


	public static int GetSessionNumber(this UserData userData) =>  userData.GetInt("SessionNumber", 0);
	public static void SetSessionNumber(this UserData userData, int sessionNumber) =>  userData.SetInt("SessionNumber", sessionNumber);
	
	/// <summary>
	/// The profile default of 0 differs from the int.MaxValue default on PlayerData.
	/// </summary>
	public static int GetSessionCount(this UserData userData) =>  userData.GetInt(Keys.SessionCount, 0);
	public static void SetSessionCount(this UserData userData, int sessionCount) =>  userData.SetInt(Keys.SessionCount, sessionCount);

	

	/// <summary>
	/// A missing or unreadable value falls back to DateTime.Now, as with the static property.
	/// </summary>
	public static DateTime GetLockoutRelease(this UserData userData) => userData.GetJsonValue(Keys.LockoutRelease).AsDateTime ?? DateTime.Now;
	public static void SetLockoutRelease(this UserData userData, DateTime lockoutRelease) => userData.SetJsonValue(Keys.LockoutRelease, lockoutRelease);

        
        /// <summary>
        /// Session number 3 with count 3 gives true, and 2 with 3 gives false. A profile with
        /// neither key set reads 0 ≥ 0, so it counts as finished.
        /// </summary>
        public static bool GetStudyFinished(this UserData userData) => userData.GetSessionNumber() >= userData.GetSessionCount();

	#endregion
    }
}
