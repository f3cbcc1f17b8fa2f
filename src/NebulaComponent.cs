/*
 * Applies a set of game effects to every object whose root collision component lies within Radius
 * minus EffectStartDepth of the nebula, and removes them when it leaves. The check is a sphere
 * overlap query repeated once per second, not trigger events. The server picks a random radius in
 * PostInit unless saved data exists. Clients get the radius through network initialization data,
 * and it is also written to and read from save data. PostInit also reports the nebula to the world
 * service and sizes a camera tint to the same radius.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

public class NebulaComponent : GameComponent {
    /// <summary>
    /// Seconds between relevancy checks, also used as the delay before the first one.
    /// </summary>
    private const float RelevancyCheckFrequency = 1.0f;

    public FloatRange RadiusRange;
    /// <summary>
    /// How far inside Radius the effect zone begins, e.g. Radius 100 with depth 20 affects objects
    /// within 80 units.
    /// </summary>
    public float EffectStartDepth;
    public List<GameEffect> NebulaEffects;
    /// <summary>
    /// Applied on top of NebulaEffects, only to the object piloted by the local player.
    /// </summary>
    public List<GameEffect> LocalPlayerNebulaEffects;

    /// <summary>
    /// Set at runtime by the server, a save load or network data, so it is hidden from the
    /// inspector.
    /// </summary>
    [HideInInspector]
    public float Radius;

    /// <summary>
    /// Objects currently under the effects, keyed by GameObject instance ID so repeated hits on one
    /// object are recognised.
    /// </summary>
    private Dictionary<int, GameObject> affectedObjects;
    /// <summary>
    /// Scratch copy used inside CheckRelevancy; it is empty between checks.
    /// </summary>
    private Dictionary<int, GameObject> tempAffectedObjects;

    private enum ENetworkMessageID
    {
        ObjectEntered,
        ObjectExited
    }

    protected override void Awake()
    {
        base.Awake();

        affectedObjects = new Dictionary<int, GameObject>();
        tempAffectedObjects = new Dictionary<int, GameObject>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        if (NetworkService.Instance.IsServer && SaveComponentData == null)
        {
            // Only the server picks a random radius, unless one was loaded; clients get it from
            // ReadNetworkInitializationData, which must run before PostInit for the tint range and
            // checks to use it.
            Radius = UnityEngine.Random.Range(RadiusRange.Minimum, RadiusRange.Maximum);
        }

        GameWorldService.Instance.OnNebulaSpawned(this);

        //Set the camera tint range to match the nebula size;
        CameraTintComponent tintComp = this.GetComponent<CameraTintComponent>();
        if (tintComp != null)
        {
            tintComp.MinTintRange = Radius;
            // The tint spans from the outer radius inward to where effects start, e.g. 100 down to
            // 80.
            tintComp.MaxTintRange = Radius - EffectStartDepth;
        }

        // Called by method name, so renaming CheckRelevancy silently stops the checks.
        InvokeRepeating("CheckRelevancy", RelevancyCheckFrequency, RelevancyCheckFrequency);
    }

    /// <summary>
    /// Copies every affected object into the scratch map, then strikes off each one found again;
    /// newly found objects are added and entered. Whatever remains in the scratch map has left the
    /// sphere. Example: affected {A, B} and overlap finds B and C, so C enters, B stays and A
    /// exits.
    /// </summary>
    private void CheckRelevancy()
    {
        foreach (KeyValuePair<int, GameObject> kvP in affectedObjects)
        {
            tempAffectedObjects.Add(kvP.Key, kvP.Value);
        }
        

        //Find all the objects in the effect sphere.
        Collider[] colliders = Physics.OverlapSphere(this.transform.position, Radius - EffectStartDepth);

        if (colliders != null)
        {
            foreach (Collider curCol in colliders)
            {
                if (curCol != null)
                {
                    // Several colliders of one object map to the same root, so the first hit
                    // enters it and later hits just take the already-removed key out of the
                    // scratch map.
                    CollisionComponent enteredCollisionComp = CollisionComponent.GetRootCollisionComponent(curCol.gameObject);

                    // The nebula's own colliders are excluded so it never affects itself.
                    if (enteredCollisionComp != null && enteredCollisionComp.gameObject != this.gameObject)
                    {
                        int objID = enteredCollisionComp.gameObject.GetInstanceID();

                        //If this object isn't already affected by the nebula, then add it.
                        if (!affectedObjects.ContainsKey(objID))
                        {
                            affectedObjects.Add(objID, enteredCollisionComp.gameObject);
                            OnEnterNebula(enteredCollisionComp.gameObject);
                        }
                        else
                        {
                            tempAffectedObjects.Remove(objID);
                        }
                    }
                }

            }
        }

        //The temp affected object list is just what's left at this point.
        foreach (GameObject remainingObj in tempAffectedObjects.Values)
        {
            OnExitNebula(remainingObj);
            // Removal goes through the instance ID, the same key used when the object was added.
            affectedObjects.Remove(remainingObj.GetInstanceID());
        }
        // Cleared so the next check starts from an empty scratch map.
        tempAffectedObjects.Clear();
    }

    private void OnEnterNebula(GameObject obj)
    {
        if (obj != null)
        {
            GameEffectComponent gameEffectComp = obj.GetComponent<GameEffectComponent>();
            if (gameEffectComp != null)
            {
                //Apply the effects to the game object
                foreach (GameEffect curEffect in NebulaEffects)
                {
                    gameEffectComp.ApplyGameEffect(curEffect);
                }

                PlayerControllerComponent pilotComp = obj.GetComponent<PlayerControllerComponent>();
                if (pilotComp != null && pilotComp.Player != null && pilotComp.Player.IsLocalPlayer)
                {
                    //Apply the effects to the local player game object
                    foreach (GameEffect curEffect in LocalPlayerNebulaEffects)
                    {
                        gameEffectComp.ApplyGameEffect(curEffect);
                    }
                }
            }
        }
    }

    private void OnExitNebula(GameObject obj)
    {
        if (obj != null)
        {
            GameEffectComponent gameEffectComp = obj.GetComponent<GameEffectComponent>();
            if (gameEffectComp != null)
            {
                //Remove the effects from the game object
                foreach (GameEffect curEffect in NebulaEffects)
                {
                    // Each configured effect is removed by its type, mirroring the per-effect
                    // apply in OnEnterNebula.
                    gameEffectComp.RemoveEffectsByType(curEffect);
                }

                PlayerControllerComponent pilotComp = obj.GetComponent<PlayerControllerComponent>();
                if (pilotComp != null && pilotComp.Player != null && pilotComp.Player.IsLocalPlayer)
                {
                    //Remove the effects from the local player game object
                    foreach (GameEffect curEffect in LocalPlayerNebulaEffects)
                    {
                        gameEffectComp.RemoveEffectsByType(curEffect);
                    }
                }
            }
        }
    }

    #region Data Saving & Loading

    public override void WriteNetworkInitializationData(NetOutgoingMessage msg)
    {
        // Only the radius is sent; the read below must take the same single float.
        msg.Write(Radius);
    }

    public override void ReadNetworkInitializationData(NetIncomingMessage msg)
    {
        // Must run before PostInit for the tint range and the overlap checks to use the server's
        // radius.
        Radius = msg.ReadFloat();
    }


    public override void SaveData()
    {
        // Save data is created lazily on the first save.
        if (this.SaveComponentData == null)
        {
            this.SaveComponentData = new SaveComponentData_Nebula();
        }
        
        SaveComponentData_Nebula data = this.SaveComponentData as SaveComponentData_Nebula;
        
        data.Radius = Radius;
    }

    public override void LoadData()
    {
        // If the stored data is missing or of another type, Radius keeps its current value.
        SaveComponentData_Nebula data = this.SaveComponentData as SaveComponentData_Nebula;

        if (data != null)
        {
            Radius = data.Radius;
        }
    }
    #endregion
}
