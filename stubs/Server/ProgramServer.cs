// Stand-in for the program's servers: the study server (version check, resources, log uploads) and the file hosts of the modules and standard batteries.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandIn.Server
{
    // Serves, on 127.0.0.1 only:
    //   GET  /version?app=&version=                      -> {"accepted": bool}: whether AcceptedVersions (empty: all) holds it
    //   GET  /resources/{app}/{type}?names=a,b&version=   -> {"a": {...}, "b": {...}} from <data>/resources/{app}/{type}/a ...
    //                                                        (404 when one is missing)
    //   POST /files/{org}/{study}/{app}/{file}            <- stored as <data>/files/{org}/{study}/{app}/{file} (empty part: "_")
    //   GET  /files/{org}/{study}/{app}/[{file}]          -> the stored file, or the names stored there as a JSON array
    // and the file hosts the program names by https://host/path, reached as /host/path (its setting PROGRAM_SERVER_URL):
    //   .../manifest.json                                 -> {"Version": ManifestVersion, "Batteries": [...], "Assessments": [...]}
    //                                                        listing <data>/resources/PART/Battery and .../Assessment
    //   .../{module file}                                 -> the module files, generated (ModuleFiles)
    public sealed class ProgramServer : IDisposable
    {
        private readonly int requestedPort;
        private static readonly ConcurrentDictionary<string, byte[]> generated = new ConcurrentDictionary<string, byte[]>();
        private HttpListener listener;
        private Task loop;

        public ProgramServer(string dataFolder, int port = 0)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            requestedPort = port;
        }

        public string DataFolder { get; }

        // The app versions the version check accepts; empty accepts every version.
        public ISet<string> AcceptedVersions { get; } = new HashSet<string>();

        // The version of the standard batteries and assessments that the manifest announces.
        public int ManifestVersion { get; set; } = 1;

        public string BaseAddress { get; private set; }

        public string UploadsFolder => Path.Combine(DataFolder, "files");

        public string ResourcesFolder(string app, string type) => Path.Combine(DataFolder, "resources", app, type);

        // The uploaded files, as paths relative to UploadsFolder with '/' separators.
        public IReadOnlyList<string> Uploads()
        {
            if (!Directory.Exists(UploadsFolder))
            {
                return new string[0];
            }
            return Directory.GetFiles(UploadsFolder, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(UploadsFolder, f).Replace(Path.DirectorySeparatorChar, '/'))
                .OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            for (int attempt = 0; ; attempt++)
            {
                int port = requestedPort != 0 ? requestedPort : FreePort();
                HttpListener candidate = new HttpListener();
                candidate.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException) when (requestedPort == 0 && attempt < 10)
                {
                    candidate.Close();
                    continue;
                }
                listener = candidate;
                BaseAddress = $"http://127.0.0.1:{port}";
                break;
            }
            loop = Task.Run(Loop);
        }

        public void Stop()
        {
            if (listener == null)
            {
                return;
            }
            listener.Close();
            try
            {
                loop?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            HttpListener current = listener;
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                (int status, byte[] body, string type) = Answer(context.Request);
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    byte[] body = Encoding.UTF8.GetBytes(e.Message);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private (int, byte[], string) Answer(HttpListenerRequest request)
        {
            string raw = request.RawUrl ?? "/";
            int queryStart = raw.IndexOf('?');
            string path = queryStart < 0 ? raw : raw.Substring(0, queryStart);
            Dictionary<string, string> query = ParseQuery(queryStart < 0 ? "" : raw.Substring(queryStart + 1));
            string[] parts = path.TrimStart('/').Split('/').Select(Uri.UnescapeDataString).ToArray();

            if (parts.Any(p => p == ".." || p.Contains('\\')))
            {
                return Text(400, "Bad path");
            }

            switch (parts[0])
            {
                case "version" when parts.Length == 1 && request.HttpMethod == "GET":
                {
                    query.TryGetValue("version", out string version);
                    bool accepted = AcceptedVersions.Count == 0 || (version != null && AcceptedVersions.Contains(version));
                    return Json(200, new Dictionary<string, object> { ["accepted"] = accepted });
                }
                case "resources" when parts.Length == 3 && request.HttpMethod == "GET":
                    return Resources(parts[1], parts[2], query.TryGetValue("names", out string names) ? names : "");
                case "files" when parts.Length == 5 && request.HttpMethod == "POST":
                    return Store(parts, request);
                case "files" when parts.Length == 5 && request.HttpMethod == "GET":
                    return ReadBack(parts);
            }

            if (request.HttpMethod != "GET" || parts.Length < 2)
            {
                return Text(404, "Not found");
            }
            string file = parts[parts.Length - 1];
            if (file == "manifest.json")
            {
                return Json(200, new Dictionary<string, object>
                {
                    ["Version"] = ManifestVersion,
                    ["Batteries"] = ResourceNames("PART", "Battery"),
                    ["Assessments"] = ResourceNames("PART", "Assessment")
                });
            }
            if (!ModuleFiles.Exists(file))
            {
                return Text(404, "Not found: " + path);
            }
            return (200, generated.GetOrAdd(file, ModuleFiles.Generate), ModuleFiles.ContentType(file));
        }

        private (int, byte[], string) Resources(string app, string type, string names)
        {
            string folder = ResourcesFolder(app, type);
            Dictionary<string, object> answer = new Dictionary<string, object>();
            foreach (string name in names.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string file = Path.Combine(folder, name);
                if (name.Contains('/') || name == ".." || !File.Exists(file))
                {
                    return Text(404, $"No {type} named {name}");
                }
                answer[name] = JsonDocument.Parse(File.ReadAllText(file)).RootElement.Clone();
            }
            return Json(200, answer);
        }

        private string[] ResourceNames(string app, string type)
        {
            string folder = ResourcesFolder(app, type);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : new string[0];
        }

        private string UploadPath(string[] parts)
        {
            return Path.Combine(new[] { UploadsFolder }.Concat(parts.Skip(1).Select(p => p.Length == 0 ? "_" : p)).ToArray());
        }

        private (int, byte[], string) Store(string[] parts, HttpListenerRequest request)
        {
            if (parts[4].Length == 0)
            {
                return Text(400, "No file name");
            }
            string file = UploadPath(parts);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                request.InputStream.CopyTo(stream);
            }
            return Json(200, new Dictionary<string, object> { ["stored"] = string.Join("/", parts.Skip(1)) });
        }

        private (int, byte[], string) ReadBack(string[] parts)
        {
            string path = UploadPath(parts);
            if (parts[4].Length == 0)
            {
                string folder = Path.GetDirectoryName(path);
                string[] names = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
                return Json(200, names);
            }
            return File.Exists(path) ? (200, File.ReadAllBytes(path), "application/octet-stream") : Text(404, "Not found");
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        private static (int, byte[], string) Json(int status, object value)
        {
            return (status, JsonSerializer.SerializeToUtf8Bytes(value), "application/json");
        }

        private static (int, byte[], string) Text(int status, string text)
        {
            return (status, Encoding.UTF8.GetBytes(text), "text/plain");
        }
    }
}
