/*
 * Swaps an object's intact mesh for a broken remainder and breaks child piece groups off as
 * physics debris. Awake caches both meshes and the remainder's scale, hides the remainder and
 * gathers the FracturePieceGroup children. Fracture breaks one group per call, and the first
 * successful call also swaps the meshes and activates every group's pieces. On the server, a
 * salvage event breaks every group, and an inventory that is empty at PostInit triggers this at
 * once. TransitionOff shrinks the remainder over ShrinkMeshDuration, while RepairAll and Recycle
 * return everything to the intact state.
 */
using UnityEngine;
using System.Collections.Generic;

public class FractureMeshComponent : GameComponent
{
    /// <summary>
    /// Seconds over which TransitionOffCoroutine scales the remainder mesh down.
    /// </summary>
    public const float ShrinkMeshDuration = 10f;

    public GameObject DefaultMesh;
    public GameObject RemainderMesh;
    public GameObject FractureImpactEffect;
    public bool AttachFractureImpactEffect;
    public bool FractureWhenSalvaged;

    public List<FracturePieceGroup> FractureGroups { get; private set; }

    /// <summary>
    /// Restored by RepairAll, and used as the base that the shrink coroutine scales from.
    /// </summary>
    Vector3 cachedRemainderMeshScale;
    MeshFilter cachedRemainerMesh;
    MeshFilter cachedDefaultMesh;
    /// <summary>
    /// Set on the first mesh swap; it guards the one-time swap and piece activation in Fracture.
    /// </summary>
    bool meshesFractured;

    bool transitioningOff;
    float transitionOffStartTime;

    /// <summary>
    /// Effects parented to this object, which Recycle unparents.
    /// </summary>
    List<SoftReference<GameObject>> attachedFractureEffects;

    protected override void Awake()
    {
        base.Awake();

        if (DefaultMesh != null)
        {
            MeshFilter defaultMesh = DefaultMesh.GetComponent<MeshFilter>();
            // A filter is cached only if it has a sharedMesh, so GetRandomPositionOnMesh has
            // vertices to sample.
            if(defaultMesh != null && defaultMesh.sharedMesh != null)
            {
                cachedDefaultMesh = defaultMesh;
            }
        }

        if (RemainderMesh != null)
        {
            cachedRemainderMeshScale = RemainderMesh.transform.localScale;

            MeshFilter remainerMesh = RemainderMesh.GetComponent<MeshFilter>();
            if(remainerMesh != null && remainerMesh.sharedMesh != null)
            {
                cachedRemainerMesh = remainerMesh;
            }

            // The remainder stays hidden until the first fracture.
            RemainderMesh.SetActive(false);
        }

        FractureGroups = new List<FracturePieceGroup>();
        // The default overload skips inactive children, so only groups active at Awake are
        // collected.
        FracturePieceGroup[] groups = GetComponentsInChildren<FracturePieceGroup>();
        foreach (FracturePieceGroup group in groups)
        {
            FractureGroups.Add(group);
        }

        attachedFractureEffects = new List<SoftReference<GameObject>>();
    }

    protected override void PostInit()
    {
        base.PostInit();

        if (FractureWhenSalvaged)
        {
            InventoryComponent invComp = GetComponent<InventoryComponent>();
            if (invComp != null)
            {
                invComp.OnSalvaged += new InventoryComponent.SalvagedDelegate(OnSalvaged);
                // Only the server forces the immediate fracture; OnSalvaged also checks IsServer
                // itself.
                if (invComp.UsedSpace == 0 && NetworkService.Instance.IsServer)
                {
                    //Force full fracture if this component has no storage.
                    OnSalvaged(invComp);
                }
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();

        RepairAll();
        transitioningOff = false;
        // Stopping by name works because the coroutine is started by the same string in
        // TransitionOff.
        StopCoroutine("TransitionOffCoroutine");

        for (int iter=0; iter<attachedFractureEffects.Count; iter++)
        {
            GameObject effect = attachedFractureEffects[iter].GetObject();

            // Effects that were reparented elsewhere in the meantime are left alone.
            if(effect != null && effect.transform.parent == transform)
            {
                effect.transform.parent = null;
            }
        }

        attachedFractureEffects.Clear();
    }

    void OnSalvaged(InventoryComponent invComp)
    {
        if (NetworkService.Instance.IsServer)
        {
            foreach (FracturePieceGroup group in FractureGroups)
            {
                Fracture(group);
            }
        }
    }

    public Vector3 GetRandomPositionOnMesh()
    {
        // Prefers the remainder whenever it is cached, even before any fracture. At least one
        // cached filter is required.
        MeshFilter mesh = cachedDefaultMesh;
        if(cachedRemainerMesh != null)
        {
            mesh = cachedRemainerMesh;
        }

        // The integer overload of Random.Range excludes its upper bound, so every index from 0 to
        // vertexCount - 1 is valid.
        Vector3 pos = mesh.sharedMesh.vertices[Random.Range(0, mesh.sharedMesh.vertexCount)];
        // Applies only the mesh object's own local scale, then this object's transform. For
        // example, vertex (1, 2, 0) with local scale (2, 2, 2) becomes (2, 4, 0) before
        // TransformPoint.
        pos = new Vector3(pos.x * mesh.transform.localScale.x, pos.y * mesh.transform.localScale.y, pos.z * mesh.transform.localScale.z);
        return transform.TransformPoint(pos);
    }

    public void RepairAll()
    {
        if(DefaultMesh != null)
        {
            DefaultMesh.SetActive(true);
        }

        if (RemainderMesh != null)
        {
            RemainderMesh.SetActive(false);
            RemainderMesh.transform.localScale = cachedRemainderMeshScale;
        }

        foreach (FracturePieceGroup group in FractureGroups)
        {
            // ResetPieces also deactivates the pieces, so they stay hidden until the next first
            // fracture reactivates them.
            group.ResetPieces();
        }

        meshesFractured = false;
    }

    /// <summary>
    /// Force the remainder of the meshes to be on. For instance, useful when loading a ship that has already died.
    /// This function forces the fracturing to be completed without the particles or animations.
    /// </summary>
    public void ForceDeadState()
    {
        // Unlike Fracture, the pieces stay inactive and attached and no effect is spawned. Marking
        // every group fractured makes later Fracture calls return false.
        meshesFractured = true;
        DefaultMesh.SetActive(false);
        if (RemainderMesh != null)
        {
            RemainderMesh.SetActive(true);
        }

        foreach (FracturePieceGroup group in FractureGroups)
        {
            group.IsFractured = true;
        }
    }

    public bool Fracture(FracturePieceGroup group)
    {
        // Returns false for null, for a group not collected in Awake, or for a group that is
        // already broken.
        if (group != null && FractureGroups.Contains(group) && !group.IsFractured)
        {
            if (!meshesFractured)
            {
                meshesFractured = true;
                DefaultMesh.SetActive(false);
                if (RemainderMesh != null)
                {
                    RemainderMesh.SetActive(true);
                }

                //Group pieces are disabled by default so they don't mix up repair placement.
                //so, when we first fracture it is important to activate the pieces.
                foreach (FracturePieceGroup tempGroup in FractureGroups)
                {
                    foreach (FracturePiece piece in tempGroup.FracturePieces)
                    {
                        piece.gameObject.SetActive(true);
                    }
                }
            }

            // Passes this object's rigidbody, so pieces with ApplyParentVelocity inherit its
            // motion.
            group.Fracture(rigidbody);

            if (FractureImpactEffect != null)
            {
                // The impact effect spawns at the position of one randomly chosen piece in the
                // group.
                FracturePiece randomPiece = group.FracturePieces[Random.Range(0, group.FracturePieces.Count)];
                GameObject effectInstance = GameManager.Instance.InstantiateGameObject(FractureImpactEffect, randomPiece.transform.position, Quaternion.identity, true);

                if(AttachFractureImpactEffect && effectInstance != null)
                {
                    // A parented effect moves with this object and is tracked so Recycle can
                    // unparent it.
                    effectInstance.transform.parent = transform;
                    attachedFractureEffects.Add(SoftReferenceService.Instance.GetSoftRef(effectInstance));
                }
            }

            return true;
        }

        return false;
    }

    public void TransitionOff()
    {
        // Repeated calls while the shrink is running do not restart the timer.
        if (!transitioningOff)
        {
            transitioningOff = true;
            transitionOffStartTime = Time.time;
            StartCoroutine("TransitionOffCoroutine");
        }
    }

    System.Collections.IEnumerator TransitionOffCoroutine()
    {
        while (Time.time - transitionOffStartTime < ShrinkMeshDuration)
        {
            // Scales linearly from 1 toward 0; for example, after 2.5 s of 10 the remainder is at
            // 75% of its cached scale.
            float scaleFactor = 1 - (Time.time - transitionOffStartTime) / ShrinkMeshDuration;
            if(RemainderMesh != null)
            {
                RemainderMesh.transform.localScale = cachedRemainderMeshScale * scaleFactor;
            }
            yield return null;
        }
    }
}
