/*
 * Keeps reusable instances per prefab name, for GameObject prefabs and PooledScriptableObject
 * assets registered with PrefabRegistryService. Init creates an inactive root container and empty
 * dictionaries. PostInit adds one empty pool per registered prefab, plus a child container for
 * each GameObject pool. Get methods reuse a returned instance or make a new one, and Return
 * methods recycle an instance and store it again. Pools are found by object name, so instances
 * must keep their prefab's name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolService : GameService
{
    /// <summary>
    /// Set in Init; a second instance logs an error and replaces the first.
    /// </summary>
    public static ObjectPoolService Instance { get; private set; }

    /// <summary>
    /// Kept inactive, so every pooled GameObject under it stays inactive in the hierarchy.
    /// </summary>
    GameObject PoolContainer;

    Dictionary<string, GameObject> SubPoolContainers;

    /// <summary>
    /// A pool key exists only for prefabs registered at PostInit; other prefabs can be neither
    /// fetched (Get returns null) nor returned.
    /// </summary>
    Dictionary<string, List<GameObject>> GameObjectPools;
    Dictionary<string, List<PooledScriptableObject>> ScriptableObjectPools;
    public ObjectPoolService()
    {

    }

    protected override void Init()
    {
        base.Init();

        if (Instance != null) { LogService.LogMessage(ELogChannel.Error, "Should never have multiple instances of type: " + this.ToString()); }
        ObjectPoolService.Instance = this;

        PoolContainer = new GameObject("ObjectPool");
        PoolContainer.SetActive(false);

        SubPoolContainers = new Dictionary<string, GameObject>();

        GameObjectPools = new Dictionary<string, List<GameObject>>();
        ScriptableObjectPools = new Dictionary<string, List<PooledScriptableObject>>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        //collect up all the prefabs we need to build our pools:
        UnityEngine.Object[] prefabs = PrefabRegistryService.Instance.GetPrefabs<UnityEngine.Object>();
        foreach (UnityEngine.Object registeredObject in prefabs)
        {
            if (registeredObject == null) { continue; }

            // Only GameObjects and PooledScriptableObjects get pools; other registered object
            // types are skipped.
            GameObject prefabObj = registeredObject as GameObject;
            if (prefabObj != null)
            {
                // When two prefabs share a name, the first one keeps the pool and the later one is
                // logged.
                if (GameObjectPools.ContainsKey(registeredObject.name))
                {
                    LogService.LogMessage(ELogChannel.Error, "GameObject pool already contains a sub pool with the name: " + registeredObject.name);
                    continue;
                }
                else
                {
                    //create a new pool:
                    GameObjectPools.Add(registeredObject.name, new List<GameObject>());
                    GameObject subContainer = new GameObject(registeredObject.name);
                    subContainer.transform.parent = PoolContainer.transform;
                    SubPoolContainers.Add(subContainer.name, subContainer);
                }
            }
            else
            {
                PooledScriptableObject scriptObj = registeredObject as PooledScriptableObject;
                if(scriptObj != null)
                {
                    if (ScriptableObjectPools.ContainsKey(registeredObject.name))
                    {
                        LogService.LogMessage(ELogChannel.Error, "ScriptableObject pool already contains a sub pool with the name: " + registeredObject.name);
                        continue;
                    }
                    else
                    {
                        ScriptableObjectPools.Add(registeredObject.name, new List<PooledScriptableObject>());
                    }
                }
            }
        }
    }

    public GameObject GetPooledObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab != null && GameObjectPools.ContainsKey(prefab.name))
        {
            List<GameObject> pool = GameObjectPools[prefab.name];

            //go through all our free objects, and find one we can grab:
            for (int i = pool.Count - 1; i >= 0; i--)
            {
                GameObject obj = pool[i];
                if(obj == null) { continue; }

                pool.RemoveAt(i);
                obj.name = prefab.name;
                obj.transform.position = position;
                obj.transform.rotation = rotation;
                obj.transform.parent = null;
                obj.SetActive(true);
                // Unity runs Start only once per component, so a reused object gets it again
                // through this message.
                obj.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
                return obj;
            }

            //no objects available, we need to create a new one:
            GameObject newObj = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
            if(newObj != null)
            {
                // Instantiate adds a clone suffix to the name, so it is reset to the prefab name
                // that ReturnPooledObject looks up.
                newObj.name = prefab.name;
                return newObj;
            }
        }

        return null;
    }

    public PooledScriptableObject GetPooledObject(PooledScriptableObject prefab)
    {
        if(prefab != null && ScriptableObjectPools.ContainsKey(prefab.name))
        {
            List<PooledScriptableObject> pool = ScriptableObjectPools[prefab.name];
            //find a pooled object:
            for(int i = pool.Count - 1; i >= 0; i--)
            {
                PooledScriptableObject obj = pool[i];
                if(obj == null) { continue; }

                pool.RemoveAt(i);
                obj.name = prefab.name;
                return obj;
            }

            //no objects available, create it:
            PooledScriptableObject newObj = UnityEngine.Object.Instantiate(prefab) as PooledScriptableObject;
            if(newObj != null)
            {
                newObj.name = prefab.name;
                return newObj;
            }
        }

        return null;
    }

    public bool ReturnPooledObject(GameObject obj)
    {
        // Returns false and leaves the object alone when its name has no pool or it is already in
        // the pool, so one object can't be stored twice.
        if (obj != null && !String.IsNullOrEmpty(obj.name) && GameObjectPools.ContainsKey(obj.name) && !GameObjectPools[obj.name].Contains(obj))
        {
            // Each GameComponent on the object and its active children resets its state before
            // being stored.
            GameComponent[] components = obj.GetComponentsInChildren<GameComponent>();
            foreach(GameComponent component in components)
            {
                component.Recycle();
            }

            //reset the object:
            obj.transform.parent = SubPoolContainers[obj.name].transform;
            obj.SetActive(false);

            //add it back to the pool:
            GameObjectPools[obj.name].Add(obj);
            return true;
        }

        return false;
    }

    public bool ReturnPooledObject(PooledScriptableObject obj)
    {
        if (obj != null && !String.IsNullOrEmpty(obj.name) && ScriptableObjectPools.ContainsKey(obj.name) && !ScriptableObjectPools[obj.name].Contains(obj))
        {
            obj.Recycle();
            ScriptableObjectPools[obj.name].Add(obj);
            return true;
        }

        return false;
    }
}
