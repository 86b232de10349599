// Stand-in for the PoolManager plug-in (PathologicalGames): a SpawnPool that reuses instances (src/ only imports the namespace).
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour
    {
        private readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
        private readonly List<Transform> despawned = new List<Transform>();

        public Transform Spawn(Transform prefab)
        {
            Transform instance = despawned.Find(t => t != null && prefabOf[t] == prefab);
            if (instance != null)
            {
                despawned.Remove(instance);
            }
            else
            {
                instance = Instantiate(prefab, transform);
                prefabOf[instance] = prefab;
            }
            // Unlike PoolManager, which sends OnSpawned and OnDespawned messages to the instance,
            // this stub only toggles the GameObject's active state.
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Despawn(Transform instance)
        {
            if (prefabOf.ContainsKey(instance) && !despawned.Contains(instance))
            {
                instance.gameObject.SetActive(false);
                despawned.Add(instance);
            }
        }

        public bool IsSpawned(Transform instance)
        {
            return prefabOf.ContainsKey(instance) && !despawned.Contains(instance);
        }
    }
}
