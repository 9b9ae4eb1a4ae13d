using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instances of one prefab: Spawn reuses a despawned one or makes a new one, Despawn deactivates
/// and keeps it.
/// </summary>
[Serializable]
public class PrefabPool
{
    public PoolObject Prefab;

    private readonly List<GameObject> spawned = new List<GameObject>();
    private readonly List<GameObject> despawned = new List<GameObject>();

    public void Awake()
    {
        spawned.Clear();
        despawned.Clear();
    }

    public GameObject Spawn()
    {
        return Spawn(null);
    }

    public GameObject Spawn(Transform parent)
    {
        GameObject go;
        if (despawned.Count > 0)
        {
            go = despawned[despawned.Count - 1];
            despawned.RemoveAt(despawned.Count - 1);
        }
        else
        {
            go = (GameObject)UnityEngine.Object.Instantiate(Prefab.gameObject);
        }
        go.transform.parent = parent;
        go.SetActive(true);
        spawned.Add(go);
        return go;
    }

    /// <summary>
    /// Only an instance that this pool handed out is taken back, once.
    /// </summary>
    public void Despawn(GameObject go)
    {
        if (!spawned.Remove(go)) return;
        go.SetActive(false);
        if (PoolManager.Instance.PoolParent != null)
            go.transform.parent = PoolManager.Instance.PoolParent.transform;
        despawned.Add(go);
    }

    /// <summary>
    /// Forgets instances that were destroyed outside the pool.
    /// </summary>
    public void Poll()
    {
        spawned.RemoveAll(go => go == null);
        despawned.RemoveAll(go => go == null);
    }
}
