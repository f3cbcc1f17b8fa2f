/*
 * Acts as the persistent singleton that starts up the game and routes spawning and destruction of
 * objects. Awake loads preferences, preloads every resource, sends Init and then PostInit to this
 * object's components, and indexes the GameService components by type ID. Spawned objects come
 * from the object pool when it can supply one, are otherwise instantiated, and are always parented
 * under one container object. Destruction works the other way: a networked object on the server
 * goes to the network server, and anything else is unregistered from soft references, then pooled
 * or destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
    public const string GameName = "Thor";

    public delegate void OnGameObjectDestroyed(GameObject obj);

    public static GameManager Instance { get; private set; }

    public GameObject SpawnedObjectContainer { get; private set; }

    private Dictionary<int, GameService> serviceByTypeID;

    private void Awake()
    {
        DontDestroyOnLoad(this);
        // Instance is assigned before the Init and PostInit messages go out, so components that
        // receive them can already read GameManager.Instance.
        Instance = gameObject.GetComponent<GameManager>();

        GamePreferences.LoadPreferences();

        // forcibly load all resources since we use file names as indexes to some of them
        Resources.LoadAll(string.Empty);

        SpawnedObjectContainer = new GameObject("SpawnedGameObjects");

        // Every component on this GameObject with an Init method runs before any PostInit runs.
        // DontRequireReceiver keeps a missing method from raising an error.
        Instance.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
        Instance.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);

        serviceByTypeID = new Dictionary<int, GameService>();

        foreach (GameService service in GetComponents<GameService>())
        {
            if (service != null)
            {
                // Services are keyed by the ID that TypeIDService gives their concrete type.
                // Dictionary.Add throws if two components map to the same ID.
                serviceByTypeID.Add(TypeIDService.Instance.GetIDFromType(service.GetType()), service);
            }
        }

        // The seed is the plain sum of the current year, month, day, hour, minute and second, so
        // it changes between runs started at different seconds.
        UnityEngine.Random.seed = System.DateTime.Now.Year + System.DateTime.Now.Month + System.DateTime.Now.Day + System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second;
    }

    private void OnApplicationQuit()
    {
        GamePreferences.Instance.SavePreferences();
    }

    public GameService GetServiceByTypeID(int id)
    {
        // Unknown IDs give null rather than throwing.
        if (serviceByTypeID.ContainsKey(id))
        {
            return serviceByTypeID[id];
        }

        return null;
    }

    public GameObject InstantiateGameObject(GameObject prefab, Vector3 position, Quaternion rotation, bool callInit = true)
    {
        if (prefab != null)
        {
            // The prefab's own height is added to the requested position, so a request at y = 2
            // for a prefab stored at y = 0.5 spawns at y = 2.5.
            position.y += prefab.transform.position.y;

            GameObject gameObj = ObjectPoolService.Instance.GetPooledObject(prefab, position, rotation);

            if (gameObj == null)
            {
                gameObj = Instantiate(prefab, position, rotation) as GameObject;

                if (gameObj != null)
                {
                    // The instance takes the prefab's name, which drops the "(Clone)" suffix that
                    // Instantiate adds.
                    gameObj.name = prefab.name;
                }
            }

            if (gameObj != null && callInit)
            {
                // Pooled objects receive Init and PostInit too, so a reused object is initialised
                // again just like a fresh one.
                gameObj.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
                gameObj.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
            }

            gameObj.transform.parent = SpawnedObjectContainer.transform;

            return gameObj;
        }
        return null;
    }

    public ScriptableObject InstantiateScriptableObject(ScriptableObject prefab, bool callInit)
    {
        ScriptableObject obj = ObjectPoolService.Instance.GetPooledObject(prefab as PooledScriptableObject);

        if (obj == null)
        {
            obj = Instantiate(prefab) as ScriptableObject;

            if (obj != null)
            {
                obj.name = prefab.name;
            }
        }

        // Only PooledScriptableObject instances are initialised. Other ScriptableObjects are
        // returned as Instantiate made them.
        if (callInit)
        {
            PooledScriptableObject pooled = obj as PooledScriptableObject;
            if (pooled != null)
            {
                pooled.Init();
            }
        }
        return obj;
    }

    public void DestroyOrRecycleObject(GameObject gameObj)
	{
        if (gameObj != null)
        {
            if (NetworkService.Instance.IsServer)
            {
                // we are the server so we're allowed to delete the object
                NetworkComponent net = gameObj.GetComponent<NetworkComponent>();
                // On the server, a networked object is handed to the network server and the method
                // returns at once. The soft-reference, pool and Destroy steps below then do not
                // run here.
                if (net != null && net.HasValidNetworkID())
                {
                    NetworkService.Instance.Server.RemoveNetworkObject(net);
                    return;
                }
            }
            else
            {
                // we're a client and not the server. only the server is allowed to delete objects
                NetworkComponent net = gameObj.GetComponent<NetworkComponent>();
                if (net != null && net.HasValidNetworkID())
                {
                    // The client only logs this and still goes on to remove the object locally.
                    LogService.LogMessage(ELogChannel.Error, "Client destroying network object " + gameObj.name + " with ID " + net.NetworkID + " without authorization from the server.");
                }
            }

            // Soft references are told about the object before it is pooled or destroyed.
            SoftReferenceService.Instance.OnObjectDestroyed(gameObj);

            // When ReturnPooledObject returns false, the pool did not take the object, so it is
            // destroyed instead.
            if (!ObjectPoolService.Instance.ReturnPooledObject(gameObj))
            {
                Destroy(gameObj);
            }
        }
    }

    public void DestroyOrRecycleObject(ScriptableObject obj)
    {
        if (obj != null)
        {
            PooledScriptableObject pooled = obj as PooledScriptableObject;
            // A ScriptableObject that is not pooled, or that the pool refuses, is destroyed.
            if (pooled == null || !ObjectPoolService.Instance.ReturnPooledObject(pooled))
            {
                Destroy(obj);
            }
        }
    }


}
