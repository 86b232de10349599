// The queries it makes of the machine it runs on.
public static class NativeMethods
{
    // Output volume, 0 to 1: this build plays through the engine's listener, so that is the volume it reports
    public static float GetVolume()
    {
        return UnityEngine.AudioListener.volume;
    }
}
