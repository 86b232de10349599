using System;

/// <summary>
/// The setting that points the program's fixed download addresses at a server: with PROGRAM_SERVER_URL set,
/// "https://host/path" becomes "$PROGRAM_SERVER_URL/host/path"; without it the address stays as it is.
/// </summary>
public static class ServerAddress
{
	public static string Resolve(string url)
	{
		string server = Environment.GetEnvironmentVariable("PROGRAM_SERVER_URL");
		if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(url) || !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
		{
			return url;
		}
		return server.TrimEnd('/') + "/" + url.Substring("https://".Length);
	}
}
