using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using RALNOFEN.Audio;
using RALNOFEN.UI.Dialogs;
using StandIn.Server;
using UnityEngine;

namespace Program.Tests.Web
{
    // The stand-in server for one test, on the loopback port that the test process's settings point at from its start;
    // with none started there, the program finds its servers offline.
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// One port for the whole process, shared by every TestServer.
        /// </summary>
        private static int port;
        public readonly ProgramServer Server;

        [ModuleInitializer]
        internal static void PointTheProcessAtTheStandIn()
        {
            // Port 0 has the system pick a free loopback port; the listener is stopped to release
            // it for the server.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Runs once at module load, before any test, so every run in this process uses this
            // port; the CA file is kept apart per process id.
            ProgramServer.PointThisProcessAt(port, Path.Combine(Path.GetTempPath(), "program-tests-server", $"ca-{Environment.ProcessId}.pem"));
        }

        public TestServer()
        {
            // Each server gets its own data folder under a new GUID, so tests do not share server
            // files.
            Server = new ProgramServer(Path.Combine(Path.GetTempPath(), "program-tests-server", Guid.NewGuid().ToString("N")), port);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
            try
            {
                // A folder that cannot be deleted does not fail the test.
                Directory.Delete(Server.DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    internal static class Web
    {
        // Runs frames until done, bounded by frames and by the wall clock (the requests are real).
        public static bool Until(Func<bool> done, double seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                // Time.frameCount counts from the engine's start, not from this call.
                if (clock.Elapsed.TotalSeconds > seconds || Time.frameCount > 200000)
                {
                    return false;
                }
                EngineHost.Tick();
            }
            return true;
        }

        // The first scene loaded as the engine does, and the first start's recalibration notice answered.
        public static void StartProgram()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(SceneTable.FirstScene);
            AnswerRecalibration();
        }

        public static void AnswerRecalibration()
        {
            // Waits up to 5 seconds for any dialog; only one titled "Recalibration" is answered,
            // any other stays open.
            Until(() => ModalDialog.Instance != null && ModalDialog.Instance.IsShowing, 5);
            if (ModalDialog.Instance.IsShowing && ModalDialog.Instance.Title == "Recalibration")
            {
                ModalDialog.Instance.Respond(ModalDialog.Response.OK);
            }
        }

        // A click as the engine delivers it: inside a frame.
        public static void Click(UnityEngine.UI.Button button)
        {
            // The click is queued for the next frame and that frame is run at once.
            EngineHost.RunNextFrame(() => button.onClick.Invoke());
            EngineHost.Tick();
        }

        // The RMS of a stream rendered (of its first samples when it is endless).
        public static double Rms(IBGCStream stream, int endlessCount = 44100)
        {
            float[] samples;
            // ChannelSamples of int.MaxValue marks an endless stream.
            if (stream.ChannelSamples == int.MaxValue)
            {
                // The count is in frames, e.g. 44100 frames × 2 channels = 88200 samples.
                samples = new float[endlessCount * stream.Channels];
                stream.Read(samples, 0, samples.Length);
            }
            else
            {
                samples = RALNOFENStream.ReadAll(stream);
            }
            double sum = 0;
            foreach (float sample in samples)
            {
                sum += sample * sample;
            }
            // An empty stream gives 0 instead of dividing zero by zero, which would give NaN.
            return samples.Length == 0 ? 0 : Math.Sqrt(sum / samples.Length);
        }
    }
}
