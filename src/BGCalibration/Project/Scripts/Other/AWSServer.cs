// The client of the program's server: version check, resources, log uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine;
using UnityEngine.Networking;

namespace RALNOFEN.Web
{
    // The server's routes:
    //   GET  /version?app=&version=                      -> { "accepted": bool }
    //   GET  /resources/{app}/{type}?names=a,b&version=   -> { "<file name>": { ...resource... }, ... }
    //   POST /files/{organization}/{study}/{app}/{file}   <- the file's bytes
    public static class AWSServer
    {
        /// <summary>
        /// Route joins this base with "/" and the path.
        /// </summary>
        private const string SERVER_ADDRESS = "https://api.example";

        /// <summary>
        /// Send adds these headers to every request.
        /// </summary>
        public static IDictionary<string, string> Header()
        {
            return new Dictionary<string, string>
            {
                { "X-App", Application.productName },
                { "X-App-Version", Application.version }
            };
        }

        private static string Route(string path)
        {
            return SERVER_ADDRESS + "/" + path;
        }

        private static UnityWebRequest Send(UnityWebRequest request, Action<UnityWebRequest, bool> callback)
        {
            foreach (KeyValuePair<string, string> header in Header())
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            // Only Result.Success counts as success; connection, HTTP-error and data-processing
            // results all pass false, with the request for details.
            request.SendWebRequest().completed += _ => callback(request, request.result == UnityWebRequest.Result.Success);
            return request;
        }

        // Calls back with whether the server could be reached and whether it still accepts this version of the app
        // (an unreachable server does not reject it).
        public static void UsingAcceptedServerVersion(StatusPanel statusPanel, Action<bool, bool> callback)
        {
            if (statusPanel != null)
            {
                statusPanel.Title = "Connecting";
                statusPanel.Status = "Checking the server version...";
            }

            string url = Route($"version?app={Uri.EscapeDataString(Application.productName)}&version={Uri.EscapeDataString(Application.version)}");
            Send(UnityWebRequest.Get(url), (request, success) =>
            {
                if (!success)
                {
                    // An unreachable server reports (false, true), leaving the version accepted.
                    callback(false, true);
                    return;
                }
                // Only a JSON object whose "accepted" is the boolean false rejects: {"accepted":
                // false} gives false, while {} or an unparsable body gives true.
                bool accepted = true;
                try
                {
                    JsonValue answer = JsonValue.Parse(request.downloadHandler.text);
                    accepted = !answer.IsJsonObject || !answer["accepted"].IsBoolean || answer["accepted"].AsBoolean;
                }
                catch (Exception)
                {
                }
                callback(true, accepted);
            });
        }

        public static void GetResources(string app, string resourceType, IEnumerable<string> names, string version,
            Action<IEnumerable<(string, JsonObject)>> successCallback, Action<int, string> errorCallback)
        {
            // The names are joined with commas before escaping, so ["a","b"] goes as "a%2Cb"; a
            // null version goes as empty.
            string url = Route($"resources/{Uri.EscapeDataString(app)}/{Uri.EscapeDataString(resourceType)}"
                + $"?names={Uri.EscapeDataString(string.Join(",", names))}&version={Uri.EscapeDataString(version ?? "")}");
            Send(UnityWebRequest.Get(url), (request, success) =>
            {
                if (!success)
                {
                    errorCallback?.Invoke((int)request.responseCode, request.error);
                    return;
                }
                JsonObject resources;
                try
                {
                    // A body that is JSON but not an object is caught by the null check below.
                    resources = JsonValue.Parse(request.downloadHandler.text).AsJsonObject;
                }
                catch (Exception e)
                {
                    errorCallback?.Invoke((int)request.responseCode, e.Message);
                    return;
                }
                if (resources == null)
                {
                    errorCallback?.Invoke((int)request.responseCode, "Resources are not a JSON object");
                    return;
                }
                // Entries whose values are not objects are dropped; the rest are passed as (file
                // name, object) pairs in a list.
                successCallback?.Invoke(resources.Where(r => r.Value.IsJsonObject).Select(r => (r.Key, r.Value.AsJsonObject)).ToList());
            });
        }

        public static void PostFileToAWS(string filePath, string organization, string study, string app, Action<UnityWebRequest, bool> callback)
        {
            // Null parts become empty path segments, e.g. a null organization and study give
            // "files///app/log.txt".
            string url = Route($"files/{Uri.EscapeDataString(organization ?? "")}/{Uri.EscapeDataString(study ?? "")}"
                + $"/{Uri.EscapeDataString(app ?? "")}/{Uri.EscapeDataString(Path.GetFileName(filePath))}");
            // The whole file is read before the request is built, so a missing file throws here
            // and nothing is sent.
            UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(File.ReadAllBytes(filePath)) { contentType = "application/octet-stream" });
            Send(request, (finished, success) => callback?.Invoke(finished, success));
        }
    }

    // Uploads the log files waiting in each user's staging folder and moves each uploaded one to the permanent folder.
    public static class LogFilesTos3
    {
        public static async Task MigrateFiles(IEnumerable<MigrationData> users, IProgress<string> currentUser, IProgress<int> remainingFiles, string app)
        {
            // Every staged file is gathered first, so the first progress report already has the
            // full count.
            List<(MigrationData user, string file)> pending = new List<(MigrationData, string)>();
            foreach (MigrationData user in users)
            {
                // Every file in the staging folder is taken, whatever its extension.
                string staging = LogDirectories.UserStagingDirectory(user.userName);
                pending.AddRange(Directory.GetFiles(staging).Select(file => (user, file)));
            }

            int remaining = pending.Count;
            remainingFiles?.Report(remaining);
            foreach ((MigrationData user, string file) in pending)
            {
                currentUser?.Report(user.userName);
                // The completion source turns the callback into an awaitable, so uploads run one
                // at a time in list order.
                TaskCompletionSource<bool> uploaded = new TaskCompletionSource<bool>();
                AWSServer.PostFileToAWS(file, user.organization, user.study, app, (request, success) => uploaded.SetResult(success));
                if (await uploaded.Task)
                {
                    string destination = Path.Combine(LogDirectories.UserPermanentDirectory(user.userName), Path.GetFileName(file));
                    // The destination name goes through FilePath.NextAvailableFilePath before the
                    // move; a failed upload leaves the file in staging for a later run.
                    File.Move(file, FilePath.NextAvailableFilePath(destination));
                }
                // The count drops whether or not the upload succeeded.
                remaining--;
                remainingFiles?.Report(remaining);
            }
        }
    }
}
