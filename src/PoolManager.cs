/*
 * Keeps object pools keyed by prefab name, built from the serialized PrefabPoolCollection. Prepare
 * finds a manager in the scene or instantiates the manager prefab from Resources. Awake destroys
 * duplicates and builds the dictionary. A scene load clears the dictionary, and the next Spawn
 * rebuilds it. Despawn returns pooled objects or destroys unpooled ones, and Update polls every
 * pool each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour {
	private static PoolManager s_instance;

	public List<PrefabPool> PrefabPoolCollection;
	public GameObject PoolParent;

	public static PoolManager Instance 
	{
		get {return s_instance;}
		private set{s_instance = value;}
	}

	public static void Prepare() {
		if (Instance == null) 
		{
			Instance = FindObjectOfType(typeof(PoolManager)) as PoolManager;
			if (Instance == null)
			{
				// Instance is assigned here only when an existing manager is found; otherwise it
				// is left to Awake of a PoolManager on the loaded object, which survives scene
				// loads.
				var prefab = Instantiate(Resources.Load("Prefabs/Lifecycle/Pool Manager")) as GameObject;
				DontDestroyOnLoad(prefab);
			}
		}

	}

	private Dictionary<string, PrefabPool> Pools = new Dictionary<string, PrefabPool>();

	private void Awake() {
		// A second manager destroys its whole GameObject, so only the first keeps the static
		// Instance.
		if (Instance != null && Instance != this) {
			Destroy(this.gameObject);
			return;
		}
		Instance = this;
		InitializePrefabPools();
	}

	private void OnLevelWasLoaded () {
		// The emptied dictionary makes the next Spawn call rebuild the pools.
		Pools.Clear();
	}

	private void InitializePrefabPools() {
		if (PrefabPoolCollection == null) {
			return;
		}

		foreach (PrefabPool pool in PrefabPoolCollection) {
			// Entries with no pool or no prefab are skipped instead of registered.
			if (pool == null || pool.Prefab == null) {
				continue;
			}

			pool.Awake();
			// Dictionary.Add throws on a second pool with the same prefab name.
			Pools.Add(pool.Prefab.PrefabName, pool);
		}
	}

	public bool PoolExists(string name) {
		return Pools.ContainsKey(name);
	}

	public bool PoolExists(GameObject go) {
		PoolObject pObj = go.GetComponent<PoolObject>();
		return pObj != null && Pools.ContainsKey(pObj.PrefabName);
	}

	public GameObject Spawn(string name, Transform poolParent) {
		// An empty dictionary, for example after a scene load, triggers a fresh lookup of the
		// manager and a rebuild of its pools before the name is looked up.
		if(Pools.Count == 0){
			s_instance = null;
			Prepare();
			s_instance.InitializePrefabPools();
		}
		PrefabPool pool;
		if (Pools.TryGetValue(name, out pool)) {
			return pool.Spawn(poolParent);
		}
		// An unknown name returns null.
		return null;
	}

	/// <summary>
	/// Warms a pool by spawning and then despawning the given number of objects; an unknown name
	/// does nothing.
	/// </summary>
	public void Preload(string name, Transform poolParent, int number) {
		PrefabPool pool;
		if (Pools.TryGetValue(name, out pool)) {
			for(int i=0; i < number; i++){
				Debug.Log("!!!"+poolParent);
				var go = pool.Spawn(poolParent);
				pool.Despawn(go);
			}
		}
	}

	public GameObject SpawnAndReset(string name, Transform poolParent)
	{
		GameObject go = Spawn(name,poolParent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.transform.localEulerAngles = Vector3.zero;
		return go;
	}

	/// <summary>
	/// Starts from the reset transform, then places the object at position relative to its parent
	/// and passes it to initAction if one is given.
	/// </summary>
	public GameObject SpawnAndSet(string name, Transform poolParent,Vector3 position, Action<GameObject> initAction = null)
	{
		GameObject go = SpawnAndReset(name,poolParent);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = position;
		if(initAction != null){
			initAction(go);
		}
		return go;
	}

	public GameObject Spawn(string name) {
		return Spawn(name,null);
	}

	public GameObject Spawn(GameObject go) {
		PoolObject pObj = go.GetComponent<PoolObject>();
		if (pObj != null && PoolExists(pObj.PrefabName)) {
			return Pools[pObj.PrefabName].Spawn();
		}
		
		// Objects with no matching pool are copied with Instantiate instead.
		return Instantiate(go) as GameObject;
	}

	public void Despawn(GameObject go) {
		if (go == null) {
			return;
		}

		PoolObject pObj = go.GetComponent<PoolObject>();
		// Objects that have no PoolObject or no matching pool are destroyed rather than kept.
		if (pObj == null || !PoolExists(pObj.PrefabName)) {
			Destroy(go);
			return;
		}
		
		Pools[pObj.PrefabName].Despawn(go);
	}

	void Update () {
		foreach (PrefabPool pool in PrefabPoolCollection) {
			pool.Poll();
		}
	}
}
