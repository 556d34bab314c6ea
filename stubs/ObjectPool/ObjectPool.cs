// Replacement for the ObjectPool script (UnityPatterns style): per-prefab lists of inactive copies kept under one "ObjectPool" object; Spawn reuses or instantiates, Recycle deactivates back into the pool.
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
	static ObjectPool instance;
	readonly Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
	readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

	static ObjectPool Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<ObjectPool>();
				if (instance == null) instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
			}
			return instance;
		}
	}

	internal static void CreatePool(GameObject prefab, int initialPoolSize)
	{
		if (prefab == null || Instance.pooledObjects.ContainsKey(prefab)) return;
		List<GameObject> list = new List<GameObject>();
		instance.pooledObjects.Add(prefab, list);
		bool active = prefab.activeSelf;
		prefab.SetActive(false);
		while (list.Count < initialPoolSize) list.Add(Instantiate(prefab, instance.transform));
		prefab.SetActive(active);
	}

	// position and rotation are local to parent (world when parent is null). A prefab without a pool gets an untracked copy.
	internal static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		GameObject obj = null;
		if (Instance.pooledObjects.TryGetValue(prefab, out List<GameObject> list))
		{
			while (obj == null && list.Count > 0)
			{
				obj = list[0];
				list.RemoveAt(0);
			}
		}
		if (obj == null) obj = Instantiate(prefab);
		obj.transform.SetParent(parent, false);
		obj.transform.localPosition = position;
		obj.transform.localRotation = rotation;
		obj.SetActive(true);
		if (list != null) instance.spawnedObjects[obj] = prefab;
		return obj;
	}

	// A pooled copy goes back inactive under the pool; anything else is destroyed.
	internal static void Recycle(GameObject obj)
	{
		if (Instance.spawnedObjects.TryGetValue(obj, out GameObject prefab))
		{
			instance.spawnedObjects.Remove(obj);
			instance.pooledObjects[prefab].Add(obj);
			obj.transform.SetParent(instance.transform, false);
			obj.SetActive(false);
		}
		else Destroy(obj);
	}

	internal static int CountPooled(GameObject prefab)
	{
		return Instance.pooledObjects.TryGetValue(prefab, out List<GameObject> list) ? list.Count : 0;
	}
}
