// Stand-in for the program's servers: the study server (version check, resources, log uploads) and the file hosts of the modules and standard batteries.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandIn.Server
{
    // A web proxy on 127.0.0.1 that is itself the program's servers: the program reaches it through the settings
    // HTTPS_PROXY=http://127.0.0.1:{port} and SSL_CERT_FILE={the file of its certificate authority}, and every
    // https://host/path that the program names is answered here, by path:
    //   GET  /version?app=&version=                      -> {"accepted": bool}: whether AcceptedVersions (empty: all) holds it
    //   GET  /resources/{app}/{type}?names=a,b&version=   -> {"a": {...}, "b": {...}} from <data>/resources/{app}/{type}/a ...
    //                                                        (404 when one is missing)
    //   POST /files/{org}/{study}/{app}/{file}            <- stored as <data>/files/{org}/{study}/{app}/{file} (empty part: "_")
    //   GET  /files/{org}/{study}/{app}/[{file}]          -> the stored file, or the names stored there as a JSON array
    //   .../manifest.json                                 -> {"Version": ManifestVersion, "Batteries": [...], "Assessments": [...]}
    //                                                        listing <data>/resources/PART/Battery and .../Assessment
    //   .../{module file}                                 -> the module files, generated (ModuleFiles)
    public sealed class ProgramServer : IDisposable
    {
        private static readonly ConcurrentDictionary<string, byte[]> generated = new ConcurrentDictionary<string, byte[]>();
        private static readonly Lazy<X509Certificate2> authority = new Lazy<X509Certificate2>(CreateAuthority);
        private static readonly ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>();
        private readonly ConcurrentDictionary<TcpClient, bool> connections = new ConcurrentDictionary<TcpClient, bool>();
        private TcpListener listener;
        private Task loop;

        public ProgramServer(string dataFolder, int port = 0)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Port = port;
        }

        public string DataFolder { get; }

        // The app versions the version check accepts; empty accepts every version.
        public ISet<string> AcceptedVersions { get; } = new HashSet<string>();

        // The version of the standard batteries and assessments that the manifest announces.
        public int ManifestVersion { get; set; } = 1;

        // The port on 127.0.0.1 (a free one when 0 was asked for, once started).
        public int Port { get; private set; }

        public string ProxyAddress => $"http://127.0.0.1:{Port}";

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
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            loop = Task.Run(Loop);
        }

        public void Stop()
        {
            if (listener == null)
            {
                return;
            }
            listener.Stop();
            try
            {
                loop?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
            // After the loop has ended, so that a connection it accepted as the listener stopped is closed too.
            foreach (TcpClient connection in connections.Keys)
            {
                connection.Dispose();
            }
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetNativeEnvironmentVariable(string name, string value, int overwrite);

        // Points this process's web requests at a stand-in on the port: the settings HTTPS_PROXY, and SSL_CERT_FILE naming
        // certificateFile, written with the stand-in's certificate authority (set where the TLS library reads it too).
        public static void PointThisProcessAt(int port, string certificateFile)
        {
            WriteAuthority(certificateFile);
            Environment.SetEnvironmentVariable("HTTPS_PROXY", $"http://127.0.0.1:{port}");
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", certificateFile);
            SetNativeEnvironmentVariable("SSL_CERT_FILE", certificateFile, 1);
        }

        // Writes the certificate authority that signs the hosts' certificates, for SSL_CERT_FILE.
        public static void WriteAuthority(string certificateFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(certificateFile)));
            File.WriteAllText(certificateFile, authority.Value.ExportCertificatePem());
        }

        private static X509Certificate2 CreateAuthority()
        {
            using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            CertificateRequest request = new CertificateRequest("CN=Program stand-in server", key, HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        // A certificate for the host, signed by the authority.
        private static X509Certificate2 Certificate(string host)
        {
            return certificates.GetOrAdd(host, name =>
            {
                ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                CertificateRequest request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(name);
                request.CertificateExtensions.Add(names.Build());
                byte[] serial = RandomNumberGenerator.GetBytes(8);
                return request.Create(authority.Value, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), serial).CopyWithPrivateKey(key);
            });
        }

        private async Task Loop()
        {
            TcpListener current = listener;
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = await current.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                connections[connection] = true;
                _ = Task.Run(() => Serve(connection));
            }
        }

        // One connection: requests answered in turn; a CONNECT turns it into a TLS tunnel to "the host" that is this server.
        private async Task Serve(TcpClient connection)
        {
            try
            {
                Stream stream = connection.GetStream();
                while (true)
                {
                    string[] head = await ReadHead(stream);
                    if (head == null)
                    {
                        return;
                    }
                    string[] requestLine = head[0].Split(' ');
                    if (requestLine[0] == "CONNECT")
                    {
                        await Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n", new byte[0]);
                        SslStream tunnel = new SslStream(stream);
                        await tunnel.AuthenticateAsServerAsync(Certificate(requestLine[1].Split(':')[0]));
                        stream = tunnel;
                        continue;
                    }
                    string length = head.Skip(1).Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        .Select(h => h.Substring("Content-Length:".Length).Trim()).FirstOrDefault();
                    byte[] body = new byte[length == null ? 0 : int.Parse(length)];
                    await stream.ReadExactlyAsync(body);

                    (int status, byte[] answer, string type) = Respond(requestLine[0], requestLine[1], body);
                    await Write(stream, $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: {type}\r\nContent-Length: {answer.Length}\r\n\r\n", answer);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is System.Security.Authentication.AuthenticationException)
            {
            }
            finally
            {
                connections.TryRemove(connection, out _);
                connection.Dispose();
            }
        }

        // The request line and headers, or null when the connection closed first.
        private static async Task<string[]> ReadHead(Stream stream)
        {
            List<byte> head = new List<byte>();
            byte[] one = new byte[1];
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                if (await stream.ReadAsync(one) == 0)
                {
                    return null;
                }
                head.Add(one[0]);
            }
            return Encoding.ASCII.GetString(head.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        }

        private static async Task Write(Stream stream, string head, byte[] body)
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head).Concat(body).ToArray());
            await stream.FlushAsync();
        }

        private (int, byte[], string) Respond(string method, string target, byte[] body)
        {
            try
            {
                return Answer(method, target, body);
            }
            catch (Exception e)
            {
                return Text(500, e.Message);
            }
        }

        private (int, byte[], string) Answer(string method, string raw, byte[] body)
        {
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
                case "version" when parts.Length == 1 && method == "GET":
                {
                    query.TryGetValue("version", out string version);
                    bool accepted = AcceptedVersions.Count == 0 || (version != null && AcceptedVersions.Contains(version));
                    return Json(200, new Dictionary<string, object> { ["accepted"] = accepted });
                }
                case "resources" when parts.Length == 3 && method == "GET":
                    return Resources(parts[1], parts[2], query.TryGetValue("names", out string names) ? names : "");
                case "files" when parts.Length == 5 && method == "POST":
                    return Store(parts, body);
                case "files" when parts.Length == 5 && method == "GET":
                    return ReadBack(parts);
            }

            if (method != "GET" || parts.Length < 2)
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

        private (int, byte[], string) Store(string[] parts, byte[] body)
        {
            if (parts[4].Length == 0)
            {
                return Text(400, "No file name");
            }
            string file = UploadPath(parts);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, body);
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
