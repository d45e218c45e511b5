// Stand-in for PathologicalGames' PoolManager plug-in, not the plug-in itself: named pools that hand
// back despawned instances of a prefab before they copy it again.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        private Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string poolName]
        {
            get
            {
                SpawnPool pool;
                if (!pools.TryGetValue(poolName, out pool))
                    pools[poolName] = pool = new SpawnPool();
                return pool;
            }
        }

        internal void clear() { pools.Clear(); }
    }

    public class SpawnPool
    {
        private Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
        private List<Transform> despawned = new List<Transform>();

        public Transform Spawn(Transform prefab)
        {
            Transform instance = despawned.Find(t => prefabOf[t] == prefab);
            if (instance != null)
            {
                despawned.Remove(instance);
            }
            else
            {
                // The copy is made at top level with no parent; the PoolManager plug-in parents
                // spawned instances under its pool's group transform unless told not to.
                instance = copy(prefab.gameObject, null).transform;
                prefabOf[instance] = prefab;
            }
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Despawn(Transform instance)
        {
            instance.gameObject.SetActive(false);
            despawned.Add(instance);
        }

        // A new, inactive copy of the object with its children and components.
        private static GameObject copy(GameObject source, Transform parent)
        {
            GameObject g = new GameObject(source.name);
            g.SetActive(parent != null && source.activeSelf);
            g.transform.parent = parent;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.components)
                if (!(c is Transform))
                    g.attach(c.copy());
            foreach (Transform child in source.transform)
                copy(child.gameObject, g.transform);
            return g;
        }
    }
}
