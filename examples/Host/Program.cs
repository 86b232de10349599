// The engine's part of a start: load the program's first scene and run frames.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;

        SceneTable.Register();
        SceneManager.LoadScene(SceneTable.FirstScene);

        EngineHost.RunFrames(frames);

        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Console.WriteLine($"{root.name}: {string.Join(", ", Array.ConvertAll(root.GetComponents<Component>(), c => c.GetType().Name))}");
        }
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:0.0} s).");
    }
}
