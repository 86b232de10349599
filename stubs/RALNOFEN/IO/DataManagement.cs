// Working replacement of the RALNOFEN tools library: data folder paths, JSON files, file names and zip archives.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LightJson;
using LightJson.Serialization;

namespace RALNOFEN.IO
{
    // Paths under the application's data folder (UnityEngine.Application.persistentDataPath).
    public static class DataManagement
    {
        public static string DataRoot
        {
            get { return UnityEngine.Application.persistentDataPath; }
        }

        public static string PathForDataFile(string directory, string fileName, bool createDirectory = true)
        {
            string folder = Path.Combine(DataRoot, directory);
            if (createDirectory)
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, fileName);
        }

        public static string PathForDataDirectory(string directory, bool dateStampFolder = false)
        {
            string folder = Path.Combine(DataRoot, directory);
            if (dateStampFolder)
            {
                folder = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd"));
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string PathForDataSubDirectory(params string[] directories)
        {
            string folder = Path.Combine(new[] { DataRoot }.Concat(directories).ToArray());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static bool DataDirectoryExists(string directory)
        {
            return Directory.Exists(Path.Combine(DataRoot, directory));
        }

        public static string[] GetDataFiles(string directory)
        {
            string folder = Path.Combine(DataRoot, directory);
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }
    }

    public static class FileReader
    {
        // Reads a JSON object from a file; parseFailure runs when the text is not a JSON object, fileFailure when the
        // file can't be read.
        public static void ReadJsonFile(string path, Action<JsonObject> success, Action parseFailure = null, Action fileFailure = null)
        {
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                fileFailure?.Invoke();
                return;
            }

            JsonObject data;
            try
            {
                data = JsonValue.Parse(text).AsJsonObject;
            }
            catch (JsonParseException)
            {
                parseFailure?.Invoke();
                return;
            }

            if (data == null)
            {
                parseFailure?.Invoke();
                return;
            }
            success(data);
        }
    }

    public static class FileWriter
    {
        public static void WriteJson(string path, Func<JsonObject> content, bool pretty = false)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(path, content().ToString(pretty));
        }
    }

    public static class FilePath
    {
        public static string SanitizeForFilename(string name, char replacement = '_', string fallback = "File")
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder clean = new StringBuilder();
            foreach (char c in name ?? "")
            {
                clean.Append(invalid.Contains(c) || char.IsControl(c) ? replacement : c);
            }
            string result = clean.ToString().Trim();
            return result.Trim('.').Length == 0 ? fallback : result;
        }

        // The path itself if nothing is there yet, otherwise "name (n).ext" with the first free n.
        public static string NextAvailableFilePath(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return path;
            }
            string directory = Path.GetDirectoryName(path) ?? "";
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int n = 1; ; n++)
            {
                string candidate = Path.Combine(directory, $"{name} ({n}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}

namespace RALNOFEN.IO.Compression
{
    // Extracts zip archives into folders, replacing files already there.
    public static class Zip
    {
        public static bool DecompressFile(string archivePath, string outputDirectory)
        {
            try
            {
                Directory.CreateDirectory(outputDirectory);
                ZipFile.ExtractToDirectory(archivePath, outputDirectory, true);
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static bool DecompressMemory(byte[] archive, string outputDirectory)
        {
            try
            {
                Directory.CreateDirectory(outputDirectory);
                using (MemoryStream stream = new MemoryStream(archive))
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    zip.ExtractToDirectory(outputDirectory, true);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}

namespace RALNOFEN.IO
{
    public static class Utility
    {
        // Moves a file, creating the destination folder; with overwrite, replaces a file already there.
        public static void SafeMove(string sourcePath, string destinationPath, bool overwrite)
        {
            string directory = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.Move(sourcePath, destinationPath, overwrite);
        }
    }
}
