// Stand-in for the pod device (an audio unit on a serial port): one pod, on the port PodPort, beside a port with nothing on it.
using System.Threading.Tasks;

namespace Stimuli.Pod
{
    public static class PodManager
    {
        public const string PodPort = "/dev/ttyUSB0";

        public static bool Initialized { get; private set; }

        public static bool PodInUse { get; set; }

        // The machine's serial ports: a built-in one where no pod answers, and the pod's.
        public static string[] GetPorts() => new[] { "/dev/ttyS0", PodPort };

        // The pod answers on its own port only.
        public static Task<bool> Initialize(string port)
        {
            Initialized = port == PodPort;
            return Task.FromResult(Initialized);
        }

        public static Task PrepareToneFilter(double frequency) => Task.CompletedTask;

        public static Task PrepareNarrowbandFilter(double frequency) => Task.CompletedTask;

        public static Task PrepareBroadbandFilter() => Task.CompletedTask;
    }
}
