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

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                Console.WriteLine($"{scene.name}: {string.Join(", ", Array.ConvertAll(root.GetComponents<MonoBehaviour>(), c => c.GetType().Name))}"
                    + (root.activeSelf ? "" : " (inactive)"));
            }
        }
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:0.0} s).");
    }
}
