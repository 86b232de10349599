// Working replacement of the RALNOFEN tools library: delimited task log files with a JSON header, and their folders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LightJson;

namespace RALNOFEN.IO
{
    // Logs waiting for upload go to the staging folder of a user; uploaded or local-only logs go to the permanent one.
    public static class LogDirectories
    {
        public static string UserStagingDirectory(string userName)
        {
            return DataManagement.PathForDataSubDirectory("Logs", "Staging", userName);
        }

        public static string UserPermanentDirectory(string userName)
        {
            return DataManagement.PathForDataSubDirectory("Logs", "Permanent", userName);
        }
    }
}

namespace RALNOFEN.IO.Logging
{
    // One log file: a first line holding a JSON header (who, what, the column and value mappings), then one delimited
    // line per record. The file is created with the first record.
    public abstract class Logger
    {
        private readonly string applicationName;
        private readonly string applicationVersion;
        private readonly string userName;
        private readonly string organization;
        private readonly string study;
        private readonly int batteryNumber;
        private readonly int[] runNumbers;
        private readonly bool pushLogs;
        private readonly string delimiter;
        private readonly List<string> buffered = new List<string>();
        private readonly DateTime created = DateTime.Now;

        protected Logger(string applicationName, string applicationVersion, string userName, string organization, string study,
            int batteryNumber, int[] runNumbers, bool pushLogs, string delimiter)
        {
            this.applicationName = applicationName;
            this.applicationVersion = applicationVersion;
            this.userName = userName;
            this.organization = organization;
            this.study = study;
            this.batteryNumber = batteryNumber;
            this.runNumbers = runNumbers ?? new int[0];
            this.pushLogs = pushLogs;
            this.delimiter = delimiter;
        }

        public abstract string Name { get; }

        public string FilePath { get; private set; }

        protected abstract JsonObject ConstructColumnMapping();

        protected abstract JsonObject ConstructValueMapping();

        protected virtual JsonObject ConstructAdditionalHeaders()
        {
            return new JsonObject();
        }

        protected static string JsonValueToString(JsonValue value)
        {
            return value.ToString();
        }

        // Writes a record now, after any records still buffered.
        protected void PushLine(params object[] values)
        {
            buffered.Add(FormatLine(values));
            Flush();
        }

        // Keeps a record in memory until the next PushLine or CloseFile.
        protected void PushLineBuffered(params object[] values)
        {
            buffered.Add(FormatLine(values));
        }

        public void CloseFile(bool compress_file = false)
        {
            Flush();
            if (compress_file && FilePath != null && File.Exists(FilePath))
            {
                string compressed = FilePath + ".gz";
                using (FileStream input = File.OpenRead(FilePath))
                using (FileStream output = File.Create(compressed))
                using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    input.CopyTo(zip);
                }
                File.Delete(FilePath);
                FilePath = null;
            }
        }

        private void Flush()
        {
            if (buffered.Count == 0)
            {
                return;
            }
            if (FilePath == null)
            {
                CreateFile();
            }
            File.AppendAllLines(FilePath, buffered);
            buffered.Clear();
        }

        private void CreateFile()
        {
            string directory = pushLogs ? LogDirectories.UserStagingDirectory(userName) : LogDirectories.UserPermanentDirectory(userName);
            string runs = string.Join("-", runNumbers.Select(r => r.ToString("000")));
            string fileName = $"{userName}_{batteryNumber:000}_{(runs.Length > 0 ? runs + "_" : "")}{Name}_{created:yy_MM_dd_HH_mm_ss}.log";
            FilePath = RALNOFEN.IO.FilePath.NextAvailableFilePath(Path.Combine(directory, fileName));

            JsonObject header = new JsonObject
            {
                { "Name", Name },
                { "Application", applicationName },
                { "Version", applicationVersion },
                { "User", userName },
                { "Organization", organization },
                { "Study", study },
                { "BatteryNumber", batteryNumber },
                { "RunNumbers", new JsonArray(runNumbers.Select(r => (JsonValue)r).ToArray()) },
                { "Created", created.ToString("o", CultureInfo.InvariantCulture) },
                { "Delimiter", delimiter },
                { "Columns", ConstructColumnMapping() },
                { "Values", ConstructValueMapping() }
            };
            foreach (KeyValuePair<string, JsonValue> entry in ConstructAdditionalHeaders())
            {
                header[entry.Key] = entry.Value;
            }
            File.WriteAllText(FilePath, header.ToString() + Environment.NewLine);
        }

        private string FormatLine(object[] values)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    line.Append(delimiter);
                }
                line.Append(FormatValue(values[i]));
            }
            return line.ToString();
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case bool b:
                    return b ? "1" : "0";
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case Enum e:
                    return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
