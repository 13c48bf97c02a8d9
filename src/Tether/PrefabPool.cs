using System.Collections.Generic;
using UnityEngine;

namespace Tether
{
    // Reuses instances of prefabs. An instance is free again once its GameObject is deactivated.
    public class PrefabPool
    {
        private readonly Transform parent;
        private readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

        public PrefabPool(Transform parent)
        {
            this.parent = parent;
        }

        // Makes sure at least `count` instances of the prefab exist, creating inactive ones.
        public void warmup(GameObject prefab, int count)
        {
            if (prefab == null)
            {
                return;
            }
            List<GameObject> pool = poolFor(prefab);
            while (pool.Count < count)
            {
                GameObject go = spawn(prefab);
                go.SetActive(false);
                pool.Add(go);
            }
        }

        // An active instance: a free one if there is one, otherwise a new one. Null for a null prefab.
        public GameObject getInstance(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }
            List<GameObject> pool = poolFor(prefab);
            foreach (GameObject go in pool)
            {
                if (!go.activeSelf)
                {
                    go.SetActive(true);
                    return go;
                }
            }
            GameObject fresh = spawn(prefab);
            if (!fresh.activeSelf)
            {
                fresh.SetActive(true);
            }
            pool.Add(fresh);
            return fresh;
        }

        // Deactivates every live instance of the prefab.
        public void deactivateAll(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }
            foreach (GameObject go in poolFor(prefab))
            {
                go.SetActive(false);
            }
        }

        // The prefab's list, without instances that were destroyed elsewhere.
        private List<GameObject> poolFor(GameObject prefab)
        {
            List<GameObject> pool;
            if (!pools.TryGetValue(prefab, out pool))
            {
                pool = new List<GameObject>();
                pools[prefab] = pool;
            }
            pool.RemoveAll(go => go == null);
            return pool;
        }

        private GameObject spawn(GameObject prefab)
        {
            if (parent != null)
            {
                return Object.Instantiate(prefab, parent);
            }
            return Object.Instantiate(prefab);
        }
    }
}
