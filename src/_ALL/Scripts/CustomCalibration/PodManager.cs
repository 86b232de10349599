// Stand-in for the pod device (an audio unit on a serial port): no pod answers here, so none is ever initialized.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Stimuli.Pod
{
    public static class PodManager
    {
        public static bool Initialized { get; private set; }

        public static bool PodInUse { get; set; }

        // The machine's serial ports, as the serial port class names them.
        public static string[] GetPorts()
        {
            if (OperatingSystem.IsWindows() || !Directory.Exists("/dev"))
            {
                return new string[0];
            }
            return Directory.GetFiles("/dev", "tty*")
                .Where(x => x.StartsWith("/dev/ttyS") || x.StartsWith("/dev/ttyUSB") || x.StartsWith("/dev/ttyACM"))
                .OrderBy(x => x)
                .ToArray();
        }

        public static Task<bool> Initialize(string port)
        {
            Initialized = false;
            return Task.FromResult(false);
        }

        public static Task PrepareToneFilter(double frequency) => Task.CompletedTask;

        public static Task PrepareNarrowbandFilter(double frequency) => Task.CompletedTask;

        public static Task PrepareBroadbandFilter() => Task.CompletedTask;
    }
}
