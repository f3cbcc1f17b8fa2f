/*
 * Makes an object explode once. On the server, death, trigger, collision or lifetime-over events
 * can set it off according to the flags, and clients explode when the server's reliable message
 * arrives. An explosion spawns an optional effect attached to the object, then collects every
 * other collidable object within the radius using its nearest collider. It damages each one and
 * applies game effects to it, optionally sparing non-hostiles. The server then notifies clients
 * and may destroy or recycle the object.
 */
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public class ExplosionComponent : GameComponent
{
    private enum ENetworkMessageID
    {
        Explosion
    }

    /// <summary>
    /// One entry per hit root object, holding its collider nearest the blast and that collider's
    /// squared distance.
    /// </summary>
    private struct ImpactedObject
    {
        public CollisionComponent CollisionComponent;
        public Collider Collider;
        public float ColliderDistSq;
    }

    public float ExplosionDamage;
    public float ExplosionRadius;
    public bool ExplodeOnDeath;
    public bool ExplodeOnCollision;
    public bool ExplodeOnLifetimeOver;
    public bool OnlyDamageHostiles;
    public List<GameEffect> ImpactEffectPrefabs;
    public GameObject ExplosionEffect;
    public bool DestroyOnExplode;

    /// <summary>
    /// Guards Explode against running twice, and is set without exploding for objects spawned dead.
    /// </summary>
    public bool Exploded { get; private set; }

    private SoftReference<GameObject> explosionEffectInstance;

    protected override void Init()
    {
        base.Init();

        // Only the server listens to these sources; clients rely on the Explosion message.
        if (NetworkService.Instance.IsServer)
        {
            DamageComponent damageComponent = GetComponent<DamageComponent>();
            if (damageComponent != null)
            {
                damageComponent.OnDeath += OnDeath;
            }

            CollisionComponent collisionComponent = GetComponent<CollisionComponent>();
            if (collisionComponent != null)
            {
                collisionComponent.OnTrigger += OnTrigger;
                collisionComponent.OnCollision += OnCollision;
            }

            Lifetime lifetime = GetComponent<Lifetime>();
            if (lifetime != null)
            {
                lifetime.OnLifetimeOver += OnLifetimeOver;
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        Exploded = false;

        GameObject instance = explosionEffectInstance.GetObject();
        if (instance != null)
        {
            // Really make sure that it gets destroyed. Some emitters might
            // have lifetimes or whatnot, so keep going.
            if (instance.transform.parent == transform)
            {
                // Only detached while still a direct child, so an effect moved elsewhere is left
                // alone.
                instance.transform.parent = null;
            }
        }

        // The reference is cleared so that a later Recycle does not touch an effect from an
        // earlier use.
        explosionEffectInstance.Clear();
    }

    private void OnDeath(DamageComponent damageComponent, bool spawnedDead)
    {
        if (ExplodeOnDeath)
        {
            if (spawnedDead)
            {
                // Marked exploded without effects or damage, so an object spawned dead cannot
                // explode later.
                Exploded = true;
            }
            else
            {
                Explode();
            }
        }
    }

    private void OnLifetimeOver()
    {
        if (ExplodeOnLifetimeOver)
        {
            Explode();
        }
    }

    /// <summary>
    /// Trigger and collision contacts are treated alike, and the other object is not checked.
    /// </summary>
    private void OnTrigger(Collider collider, GameObject source)
    {
        if (ExplodeOnCollision)
        {
            Explode();
        }
    }

    private void OnCollision(Collision collision, GameObject source)
    {
        if (ExplodeOnCollision)
        {
            Explode();
        }
    }

    private void Explode()
    {
        if (!Exploded)
        {
            Exploded = true;

            if (ExplosionEffect != null)
            {
                GameObject effectInstance = GameManager.Instance.InstantiateGameObject(ExplosionEffect, transform.position, Quaternion.identity, true);
                if (effectInstance != null)
                {
                    // Parented so the effect follows the object; the soft reference lets Recycle
                    // find it.
                    effectInstance.transform.parent = transform;
                    explosionEffectInstance = SoftReferenceService.Instance.GetSoftRef(effectInstance);
                }
            }

            FactionComponent factionComponent = gameObject.GetComponent<FactionComponent>();
            GameObject instigator = null;
            if (factionComponent != null)
            {
                // Damage is credited to the faction's instigator when there is one, otherwise to
                // this object, and that object is excluded from the blast.
                instigator = factionComponent.GetInstigator();
            }
            if (instigator == null)
            {
                instigator = gameObject;
            }

            List<ImpactedObject> impactList = new List<ImpactedObject>();
            Collider[] objs = Physics.OverlapSphere(transform.position, ExplosionRadius);
            if (objs != null)
            {
                foreach (Collider collider in objs)
                {
                    if (collider != null && collider.gameObject != null)
                    {
                        // Colliders are grouped by their root collision component, so an object
                        // with several colliders is hit once.
                        CollisionComponent collisionComponent = CollisionComponent.GetRootCollisionComponent(collider.gameObject);

                        if (collisionComponent == null)
                        {
                            continue;
                        }

                        if (collisionComponent.gameObject == gameObject)
                        {
                            continue;
                        }

                        if (collisionComponent.gameObject == instigator)
                        {
                            continue;
                        }

                        // Measured to the collider's transform position, not its closest surface,
                        // in squared units.
                        float dist = (collider.transform.position - transform.position).sqrMagnitude;
                        // Only add the nearest collider for the object.
                        bool foundImpacted = false;
                        for (int i = 0; i < impactList.Count; i++)
                        {
                            if (impactList[i].CollisionComponent == collisionComponent)
                            {
                                foundImpacted = true;

                                if (dist < impactList[i].ColliderDistSq)
                                {
                                    // The list holds structs, so the entry is copied, changed and
                                    // written back. Example: colliders at squared distances 9 and
                                    // then 4 on one object leave 4 stored.
                                    ImpactedObject temp = impactList[i];
                                    temp.Collider = collider;
                                    temp.ColliderDistSq = dist;
                                    impactList[i] = temp;
                                }
                                break;
                            }
                        }

                        if (foundImpacted)
                        {
                            continue;
                        }

                        ImpactedObject impactedObject = new ImpactedObject();
                        impactedObject.CollisionComponent = collisionComponent;
                        impactedObject.Collider = collider;
                        impactedObject.ColliderDistSq = dist;
                        impactList.Add(impactedObject);
                    }
                }
            }

            for (int i = 0; i < impactList.Count; i++)
            {
                // Filtering needs this object to have a faction, and hit objects without one are
                // not filtered out.
                if (OnlyDamageHostiles && factionComponent != null)
                {
                    FactionComponent hitObjFactionComponent = impactList[i].CollisionComponent.GetComponent<FactionComponent>();
                    if (hitObjFactionComponent != null &&
                        FactionService.Instance.GetRelationship(hitObjFactionComponent.FactionID, factionComponent.FactionID) != EFactionRelationship.Hostile)
                    {
                        continue;
                    }
                }

                if (ExplosionDamage > 0.0f)
                {
                    DamageComponent damageComponent = impactList[i].CollisionComponent.GetComponent<DamageComponent>();
                    if (damageComponent != null)
                    {
                        DamageComponent.DamageInfo damageInfo = new DamageComponent.DamageInfo();
                        damageInfo.Damage = ExplosionDamage;
                        damageInfo.Collider = impactList[i].Collider;
                        damageInfo.ImpactPoint = transform.position;
                        // Points from the hit collider toward the blast centre.
                        damageInfo.ImpactNormal = (transform.position - impactList[i].Collider.transform.position).normalized;
                        damageInfo.Instigator = instigator;
                        // Identifies this explosion as the damage source by its instance ID.
                        damageInfo.SourceID = GetInstanceID();
                        damageInfo.ImpactEffectCooldown = 0.25f;
                        damageComponent.Damage(damageInfo);
                    }
                }

                // Effects are applied even when the damage is zero or the object has no
                // DamageComponent.
                if (ImpactEffectPrefabs != null)
                {
                    GameEffectComponent effects = impactList[i].CollisionComponent.GetComponent<GameEffectComponent>();
                    if (effects != null)
                    {
                        foreach (GameEffect effect in ImpactEffectPrefabs)
                        {
                            effects.ApplyGameEffect(effect);
                        }
                    }
                }
            }

            if (NetworkService.Instance.IsServer)
            {
                // Sent only from the server; each client then runs Explode itself, where the
                // Exploded flag blocks a repeat.
                SendReliableMessageToClients((byte)ENetworkMessageID.Explosion);

                // The message goes out before the object is destroyed or recycled.
                if (DestroyOnExplode)
                {
                    GameManager.Instance.DestroyOrRecycleObject(gameObject);
                }
            }
        }
    }

    public override void ReadReliableMessageFromServerData(NetIncomingMessage msg, byte messageID)
    {
        ENetworkMessageID messageType = (ENetworkMessageID)messageID;
        switch (messageType)
        {
            case ENetworkMessageID.Explosion:
                // Clients compute damage and effects from their own physics query, not from data
                // in the message.
                Explode();
                break;
        }
    }
}
