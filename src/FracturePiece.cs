/*
 * Controls one debris piece: it records the piece's local placement, flings it away as a free
 * rigidbody, then shrinks it and hands it back to its owning group. Init must run before Detach
 * and ResetPiece, because both rely on the cached parent and starting transform. Detach schedules
 * StartTransitionOff after 30 s, which starts the shrink and schedules TransitionFinished 10 s
 * later. ResetPiece cancels both pending calls and restores the piece.
 */
using UnityEngine;

public class FracturePiece : MonoBehaviour
{
    public bool ApplyParentVelocity;
    public bool AddOrbitVelocity;

    private readonly FloatRange FracturePieceHorizontalVelocity = new FloatRange(2f, 6f);
    private readonly FloatRange FracturePieceVerticalVelocity = new FloatRange(1f, 2f);
    private readonly FloatRange FracturePieceAngularVelocity = new FloatRange(-0.25f, 0.25f);

    private const float OrbitSpeed = 5f;
    /// <summary>
    /// Seconds a detached piece drifts before it starts shrinking.
    /// </summary>
    private const float DetachedTimeBeforeTransitionOff = 30f;
    /// <summary>
    /// Seconds the shrink lasts before the owner is told the piece has finished.
    /// </summary>
    private const float TransitionOffTime = 10f;

    private float transitionOffStartTime;

    public float VelocityDrag = 0.05f;

    /// <summary>
    /// The parent captured at Init. Reset returns the piece here, and Detach measures the outward
    /// direction from it.
    /// </summary>
    public Transform CachedParent { get; private set; }

    [HideInInspector]
    public FracturePieceGroup Owner;

    Vector3 startingPosition;
    Quaternion startingRotation;
    Vector3 startingScale;

    public void Init()
    {
        CachedParent = transform.parent;

        startingPosition = transform.localPosition;
        startingRotation = transform.localRotation;
        startingScale = transform.localScale;
    }

    public void ResetPiece()
    {
        if(rigidbody != null)
        {
            // Destroy takes effect at the end of the frame, not immediately.
            Destroy(rigidbody);
        }

        transform.parent = CachedParent;

        transform.localPosition = startingPosition;
        transform.localRotation = startingRotation;
        transform.localScale = startingScale;

        // Cancels pending timed calls so a reset piece does not start shrinking or report back
        // later.
        CancelInvoke("StartTransitionOff");
        CancelInvoke("TransitionFinished");
    }

    public void Detach(Rigidbody parentRigidBody)
    {
        if (rigidbody == null)
        {
            // The new body has no gravity, no angular drag and only the linear drag set by
            // VelocityDrag.
            gameObject.AddComponent<Rigidbody>();
            rigidbody.isKinematic = false;
            rigidbody.useGravity = false;
            rigidbody.angularDrag = 0;
            rigidbody.drag = VelocityDrag;
        }

        // Reparenting stops the piece from moving with the object it broke off from.
        transform.parent = GameManager.Instance.SpawnedObjectContainer.transform;

        // The direction is normalized before y is zeroed, so a tilted offset gives less than full
        // speed. For example, (0.6, 0.8, 0) becomes (0.6, 0, 0), and the horizontal speed is
        // scaled by 0.6.
        Vector3 direction = (transform.position - CachedParent.transform.position).normalized;
        direction.y = 0;
        Vector3 force = direction * Random.Range(FracturePieceHorizontalVelocity.Minimum, FracturePieceHorizontalVelocity.Maximum);
        // Subtracting 1 to 2 always gives the piece some downward drift.
        force.y -= Random.Range(FracturePieceVerticalVelocity.Minimum, FracturePieceVerticalVelocity.Maximum);

        if (Owner != null && Owner.rigidbody != null)
        {
            force += Owner.rigidbody.velocity;
        }

        rigidbody.velocity = force;

        if (ApplyParentVelocity && parentRigidBody != null)
        {
            rigidbody.velocity += parentRigidBody.velocity;
        }

        if (AddOrbitVelocity)
        {
            Vector3 position = transform.position;
            position.y = 0;
            position.Normalize();
            // Replaces every velocity set above, including owner and parent velocity, with a
            // fixed-speed vector built from the horizontal world position rotated by RotateY.
            rigidbody.velocity = position.RotateY(Mathf.PI / 2.0f) * OrbitSpeed;
        }

        rigidbody.angularVelocity = new Vector3(
            Random.Range(FracturePieceAngularVelocity.Minimum, FracturePieceAngularVelocity.Maximum),
            Random.Range(FracturePieceAngularVelocity.Minimum, FracturePieceAngularVelocity.Maximum),
            Random.Range(FracturePieceAngularVelocity.Minimum, FracturePieceAngularVelocity.Maximum));

        Invoke("StartTransitionOff", DetachedTimeBeforeTransitionOff);
    }

    void StartTransitionOff()
    {
        transitionOffStartTime = Time.time;
        StartCoroutine("TransitionOff");
        Invoke("TransitionFinished", TransitionOffTime);
    }

    System.Collections.IEnumerator TransitionOff()
    {
        while (true)
        {
            // Scale falls linearly from the starting scale, reaching half at 5 s and zero at 10 s.
            // The loop has no exit and ends when the object is deactivated.
            transform.localScale = startingScale * (1 - (Time.time - transitionOffStartTime) / TransitionOffTime);
            yield return new WaitForFixedUpdate();
        }
    }

    void TransitionFinished()
    {
        if (Owner != null)
        {
            Owner.OnFracturePieceTransitionOff(this);
        }
    }
}
