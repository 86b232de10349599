// Stand-in for the Unity engine: UnityWebRequest and its handlers, sent for real with one shared HttpClient in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends each request on the thread pool through one shared HttpClient.
    /// UnityWebRequestAsyncOperation checks isDone once per frame through EngineHost before calling
    /// SetDone. Result, code, headers and handler data are written on the background thread before
    /// the volatile done flag is set, so read them only after isDone.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            EngineHost.RunNextFrame(Poll);
        }

        public UnityWebRequest webRequest { get; }

        public override bool isDone
        {
            get { return webRequest.isDone; }
        }

        public override float progress
        {
            get { return webRequest.isDone ? 1f : webRequest.downloadProgress * 0.99f; }
        }

        private void Poll()
        {
            if (webRequest.isDone)
            {
                SetDone();
            }
            else
            {
                EngineHost.RunNextFrame(Poll);
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;
        private CancellationTokenSource cancel;
        private volatile bool done;
        private bool sent;

        public UnityWebRequest() : this((string)null, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url, string method) : this(url, method, null, null)
        {
        }

        public UnityWebRequest(Uri uri, string method) : this(uri.AbsoluteUri, method, null, null)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri.AbsoluteUri, method, downloadHandler, uploadHandler)
        {
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// redirectLimit and useHttpContinue are stored but never applied to the HttpClient, unlike
        /// Unity.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public Uri uri
        {
            get { return new Uri(url); }
            set { url = value.AbsoluteUri; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public bool isModifiable
        {
            get { return !sent; }
        }

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        /// <summary>
        /// Progress is not measured here: it reads -1 before sending, 0.5 in flight and 1 when
        /// done, whereas Unity reports the real fraction.
        /// </summary>
        public float downloadProgress
        {
            get { return done ? 1f : sent ? 0.5f : -1f; }
        }

        public float uploadProgress
        {
            get { return done ? 1f : sent ? 0.5f : -1f; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData));
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] data = Encoding.UTF8.GetBytes(EscapeURL(postData ?? ""));
            UploadHandlerRaw upload = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] });
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> field in formFields)
            {
                form.AddField(field.Key, field.Value);
            }
            return Post(uri, form);
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s.Replace("+", " "));
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return requestHeaders.TryGetValue(name, out string value) ? value : "";
        }

        public string GetResponseHeader(string name)
        {
            return responseHeaders != null && responseHeaders.TryGetValue(name, out string value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent");
            }
            sent = true;
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e.Message);
                return new UnityWebRequestAsyncOperation(this);
            }
            Task.Run(() => Send(message, cancel.Token));
            return new UnityWebRequestAsyncOperation(this);
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null && uploadHandler.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task Send(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(message, token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(token);
                    responseCode = (long)response.StatusCode;
                    responseHeaders = response.Headers.Concat(response.Content.Headers)
                        .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                    uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
                    downloadedBytes = (ulong)body.Length;
                    string handlerError = null;
                    if (downloadHandler != null)
                    {
                        handlerError = downloadHandler.Receive(body);
                    }
                    if (responseCode >= 400)
                    {
                        Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase);
                    }
                    else if (handlerError != null)
                    {
                        Finish(Result.DataProcessingError, handlerError);
                    }
                    else
                    {
                        Finish(Result.Success, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout");
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e is HttpRequestException ? "Cannot connect to destination host" : e.Message);
            }
            finally
            {
                message.Dispose();
            }
        }

        private bool aborted;

        private void Finish(Result result, string error)
        {
            this.result = result;
            this.error = error;
            done = true;
        }

        public void Abort()
        {
            if (sent && !done)
            {
                aborted = true;
                cancel.Cancel();
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
        }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] received;

        public byte[] data
        {
            get { return received; }
        }

        public string text
        {
            get { return received != null ? Encoding.UTF8.GetString(received) : null; }
        }

        public bool isDone
        {
            get { return received != null; }
        }

        public string error { get; private set; }

        internal string Receive(byte[] body)
        {
            received = body;
            error = Process(body);
            return error;
        }

        protected virtual string Process(byte[] body)
        {
            return null;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        public DownloadHandlerFile(string path, bool append) : this(path)
        {
            this.append = append;
        }

        private readonly bool append;

        public bool removeFileOnAbort { get; set; }

        /// <summary>
        /// The body is written in one go once the whole response is in memory, unlike Unity, which
        /// streams to disk as data arrives. removeFileOnAbort is ignored, and an abort before the
        /// body arrives leaves no file.
        /// </summary>
        protected override string Process(byte[] body)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (FileStream file = new FileStream(path, append ? FileMode.Append : FileMode.Create))
            {
                file.Write(body, 0, body.Length);
            }
            return null;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly bool readable;
        private byte[] image;
        private Texture2D decoded;

        public DownloadHandlerTexture() : this(true)
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
            this.readable = readable;
        }

        /// <summary>
        /// Decodes on the first read of texture, on the calling thread, rather than as the download
        /// completes as in Unity. A failed decode gives null and is tried again on each read.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null && image != null)
                {
                    decoded = new Texture2D(2, 2);
                    if (!decoded.LoadImage(image, !readable))
                    {
                        decoded = null;
                    }
                }
                return decoded;
            }
        }

        protected override string Process(byte[] body)
        {
            image = body;
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerTexture)?.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return GetTexture(uri, false);
        }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        /// <summary>
        /// Always 0 here, while Unity reports the fraction uploaded.
        /// </summary>
        public float progress
        {
            get { return 0f; }
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] value, string fileName, string mimeType)> fields =
            new List<(string, byte[], string, string)>();
        private readonly string boundary = "----StandInFormBoundary" + Guid.NewGuid().ToString("N");
        private bool multipart;

        public void AddField(string fieldName, string value)
        {
            fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (!multipart)
                {
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f =>
                        Networking.UnityWebRequest.EscapeURL(f.name) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.value)))));
                }
                MemoryStream body = new MemoryStream();
                foreach (var f in fields)
                {
                    string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\""
                        + (f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType : "")
                        + "\r\n\r\n";
                    byte[] headBytes = Encoding.UTF8.GetBytes(head);
                    body.Write(headBytes, 0, headBytes.Length);
                    body.Write(f.value, 0, f.value.Length);
                    body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
                }
                byte[] tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                body.Write(tail, 0, tail.Length);
                return body.ToArray();
            }
        }
    }
}
