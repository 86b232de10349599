// Fetches the files that battery stages name by URL, keeping a copy in the data folder.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RALNOFEN.IO;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadCache : MonoBehaviour
{
    private const string CACHE_DIR = "DownloadCache";

    // Hands the file at url to onData, from the cache when it was fetched before; onError gets the reason it failed
    public void GetURL(string url, Action<byte[]> onData, Action<string> onError)
    {
        StartCoroutine(Fetch(url, onData, onError));
    }

    private static string CachePath(string url)
    {
        string name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
        return Path.Combine(DataManagement.PathForDataSubDirectory(CACHE_DIR), name + Path.GetExtension(new Uri(url).AbsolutePath));
    }

    private IEnumerator Fetch(string url, Action<byte[]> onData, Action<string> onError)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            onError($"Invalid URL: \"{url}\"");
            yield break;
        }

        string path = CachePath(url);
        if (File.Exists(path))
        {
            onData(File.ReadAllBytes(path));
            yield break;
        }

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                onError(request.error);
                yield break;
            }

            byte[] data = request.downloadHandler.data;
            File.WriteAllBytes(path, data);
            onData(data);
        }
    }
}
