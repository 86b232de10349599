// The engine's part of a start: load the program's first scene and run frames until the program quits or is closed.
using System;
using System.IO;
using System.Threading;
using StandIn.Server;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    private static volatile bool closed;

    // dotnet run --project examples/Host -- [meter sensitivity]
    public static void Main(string[] args)
    {
        // The program's servers: the stand-in on this machine, unless the settings already point at one
        ProgramServer server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HTTPS_PROXY")))
        {
            server = new ProgramServer(Path.Combine(Path.GetTempPath(), "ProgramServer"));
            server.Start();
            ProgramServer.PointThisProcessAt(server.Port, Path.Combine(server.DataFolder, "ca.pem"));
        }
        // The sound level meter of the pod calibration, hearing what the engine plays: the dB SPL that an output of RMS 1
        // reads, from the first argument, else 40
        LevelMeter meter = new LevelMeter("127.0.0.1", "admin", "admin") { Sensitivity = args.Length > 0 ? double.Parse(args[0]) : 40 };
        meter.Start();
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            closed = true;
        };

        SceneTable.Register();
        SceneManager.LoadScene(SceneTable.FirstScene);
        while (!closed && !Application.QuitRequested)
        {
            EngineHost.Tick();
            Thread.Sleep(1000 / 60);
        }
        if (!Application.QuitRequested)
        {
            Application.Quit();
        }
        meter.Stop();
        server?.Stop();
    }
}
