/*
 * Keeps two settings, a set of hidden battery names and a standard data version, in static fields
 * and persists them as one JSON object in a configuration file. Initialize loads the file only on
 * its first call. If either of the reader's two fallback callbacks runs, Serialize rewrites the
 * file from whatever values the fields hold after the read.
 */
using RALNOFEN.IO;
using System.Collections.Generic;
using LightJson;

using System.Linq;

public static class SystemSettings
{

    private static readonly string dataDir = "System";
    private static readonly string configFileName = "Configuration.json";
    /// <summary>
    /// Set before loading, so later Initialize calls do nothing even if the read fails.
    /// </summary>
    private static bool initialized = false;

    public static HashSet<string> HiddenBatteries = new HashSet<string>();
    /// <summary>
    /// -1 means no version was stored; Serialize writes it back as -1.
    /// </summary>
    public static int StandardDataVersion = -1;

    public static void Initialize()
    {
        if (!initialized)
        {
            initialized = true;
            Deserialize();
        }
    }

    private static void Deserialize()
    {
        bool extraSerialization = false;
        string path = DataManagement.PathForDataFile(dataDir, configFileName, true);

        FileReader.ReadJsonFile(path,
            jsonConfiguration =>
            {
                if (jsonConfiguration.ContainsKey("HiddenBatteries"))
                {
                    JsonValue jsonHiddenBatteries = jsonConfiguration["HiddenBatteries"];
                    // A missing key leaves the set unchanged.
                    foreach (JsonValue jsonHiddenBattery in jsonHiddenBatteries.AsJsonArray)
                    {
                        // Names are added to the existing set without clearing it, so repeated
                        // names collapse to one entry.
                        HiddenBatteries.Add(jsonHiddenBattery.AsString);
                    }
                }

                if (jsonConfiguration.ContainsKey("StandardsVersion"))
                {
                    JsonValue jsonStandardsVersion = jsonConfiguration["StandardsVersion"];
                    StandardDataVersion = jsonStandardsVersion.AsInteger;
                }
                else
                {
                    // Reset so that a file without the key reads as "no version".
                    StandardDataVersion = -1;
                }
            },
            () =>
            {
                // Success just JsonException failure; serialize again
                extraSerialization = true;
            },
            () =>
            {
                // Failure; serialize again
                extraSerialization = true;
            });

        // The flag is checked after ReadJsonFile returns, so the rewrite runs once no matter which
        // fallback set it.
        if (extraSerialization)
        {
            UnityEngine.Debug.Log("Extra serialization to update files");
            Serialize();
        }
    }

    public static void Serialize()
    {
        FileWriter.WriteJson(DataManagement.PathForDataFile(dataDir, configFileName, true),
            () =>
            {
                JsonObject jsonConfiguration = new JsonObject();
                // Set order is not guaranteed, so the written array order may differ from the
                // loaded file.
                jsonConfiguration.Add("HiddenBatteries",
                    new JsonArray(
                        HiddenBatteries.Select(x => new JsonValue(x)).ToArray()
                    )
                );
                jsonConfiguration.Add("StandardsVersion", StandardDataVersion);
                return jsonConfiguration;
            }, true);
    }
}
