using UnityEngine;

/// <summary>
/// Marks a prefab, and each object spawned from it, with the name of its pool.
/// </summary>
public class PoolObject : MonoBehaviour
{
    public string PrefabName;
}
