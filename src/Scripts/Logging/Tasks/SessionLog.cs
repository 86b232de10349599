/*
 * Records progress through a session protocol with one row per battery, script, message or end
 * element, each stamped with the protocol's current element number and the epoch time. Each row
 * begins with the element type's integer value, which selects the column layout keyed by that
 * number as a string. The value mapping lets readers turn that integer back into a
 * SessionElementType name. Unlike the task logs, the base logger gets the session number and no
 * run numbers, and the extra headers carry the study and protocol names.
 */
using System;

using RALNOFEN.IO.Logging;
using RALNOFEN.Study;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Study;

/// <summary>
/// Handles the logging of session progress data.
/// </summary>
public class SessionLog : Logger {
	public override string Name { get { return "SessionLog"; } }

	/// <summary>
	/// Initializes this object, including writing column mapping to drive.
	/// </summary>
	public SessionLog()
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, RALNOFENScience.SessionNumber, null, RALNOFENScience.PushLogs, "|") {
    }

	protected override LightJson.JsonObject ConstructColumnMapping() {
		return new LightJson.JsonObject
		{
			{ 0.ToString(), new LightJson.JsonArray("ElementType", "Element", "BatteryNumber", "Battery", "End", "Time") },
			{ 2.ToString(), new LightJson.JsonArray("ElementType", "Element", "Time") },
			{ 1.ToString(), new LightJson.JsonArray("ElementType", "Element", "Time") },
			{ 3.ToString(), new LightJson.JsonArray("ElementType", "Element", "Time") },
		};
	}

	protected override LightJson.JsonObject ConstructValueMapping() {
		return new LightJson.JsonObject
		{
			{ "ElementType", EnumUtility.ToJsonObject<SessionElementType>() },
		};
	}

	protected override LightJson.JsonObject ConstructAdditionalHeaders() {
		return new LightJson.JsonObject
        {
			{"StudyName", RALNOFENScience.StudyName},
			{"ProtocolName", RALNOFENScience.ProtocolName},
			{"ProtocolKey", RALNOFENScience.ProtocolKey},
		};
	}

	public void LogBattery(string batteryName, int batteryNumber, bool finished) {
		PushLine((int)SessionElementType.Battery, ProtocolManager.ElementNumber, batteryNumber, batteryName, finished, Epoch.Time);
	}

	public void LogScript() {
		PushLine((int)SessionElementType.Script, ProtocolManager.ElementNumber, Epoch.Time);
	}

	public void LogMessage() {
		PushLine((int)SessionElementType.Message, ProtocolManager.ElementNumber, Epoch.Time);
	}

	public void LogEnd() {
		PushLine((int)SessionElementType.End, ProtocolManager.ElementNumber, Epoch.Time);
	}
}
