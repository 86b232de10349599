// The name and version that the logs, reports and uploads carry.
public static class ApplicationData
{
    public static string Name => UnityEngine.Application.productName;

    public static string Version => UnityEngine.Application.version;
}
