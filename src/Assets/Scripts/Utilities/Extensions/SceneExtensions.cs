/*
 * Adds scene-level helpers: finding the first MonoBehaviour of a type under the root objects, and
 * activating or deactivating all root objects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
 
public static class SceneExtensions
{
    public static T GetMonoBehaviour<T>(this Scene scene, bool includeInactive = false) where T : MonoBehaviour
    {
        foreach (var root in scene.GetRootGameObjects())
        {
            T comp = root.GetComponentInChildren<T>(includeInactive);
            if (comp != null)
            {
                return comp;
            }
        }
        // Returns null when no root object, and nothing below one, has the component.
        return null;
    }

    public static void SetActive(this Scene scene, bool active)
    {
        foreach (var go in scene.GetRootGameObjects())
        {
            go.SetActive(active);
        }
    }
}
