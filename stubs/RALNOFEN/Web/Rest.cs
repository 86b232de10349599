// Working replacement of the RALNOFEN tools library: REST requests through the engine's UnityWebRequest.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace RALNOFEN.Web.Utility
{
    // Sends a request to the URL the caller gives and calls back with the finished request and whether it succeeded.
    public static class Rest
    {
        private static int activePosts;

        public static int GetNumActivePosts()
        {
            return activePosts;
        }

        public static void GetRequest(string url, IDictionary<string, string> headers, Action<UnityWebRequest, bool> completionAction, int timeoutSeconds = 0)
        {
            Send(new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, new DownloadHandlerBuffer(), null), headers, completionAction, timeoutSeconds, false);
        }

        public static void PostRequest(string url, IDictionary<string, string> headers, string data, Action<UnityWebRequest, bool> completionAction, int timeoutSeconds = 0)
        {
            Send(WithBody(url, UnityWebRequest.kHttpVerbPOST, data), headers, completionAction, timeoutSeconds, true);
        }

        public static void PutRequest(string url, IDictionary<string, string> headers, string data, Action<UnityWebRequest, bool> completionAction, int timeoutSeconds = 0)
        {
            Send(WithBody(url, UnityWebRequest.kHttpVerbPUT, data), headers, completionAction, timeoutSeconds, true);
        }

        private static UnityWebRequest WithBody(string url, string method, string data)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(data ?? "")) { contentType = "application/json" };
            return new UnityWebRequest(url, method, new DownloadHandlerBuffer(), upload);
        }

        private static void Send(UnityWebRequest request, IDictionary<string, string> headers, Action<UnityWebRequest, bool> completionAction, int timeoutSeconds, bool isPost)
        {
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            request.timeout = timeoutSeconds;

            if (isPost)
            {
                Interlocked.Increment(ref activePosts);
            }
            request.SendWebRequest().completed += _ =>
            {
                if (isPost)
                {
                    Interlocked.Decrement(ref activePosts);
                }
                completionAction?.Invoke(request, request.result == UnityWebRequest.Result.Success);
            };
        }
    }
}
