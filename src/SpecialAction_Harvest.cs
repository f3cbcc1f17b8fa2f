/*
 * Sprays tracer effects toward the current aim point, each along a randomly jittered direction
 * that stops at the nearest non-owner hit within Range. Tick turns EmissionRate into a fractional
 * budget for each tick and emits one tracer for every whole unit accumulated.
 */
using UnityEngine;

public class SpecialAction_Harvest : SpecialAction_Aimed
{
    public int EmissionRate;
    public float AimErrorConeAngle;
    public VFXTracer Effect;
    public float EffectOffset = 5.0f;

    private float emissionCounter;
    private System.Random numberGenerator;

    protected override void PostInit()
    {
        base.PostInit();
        // The seed is drawn at random, so actions set up within the same second do not share a
        // random sequence.
        numberGenerator = new System.Random(Random.Range(int.MinValue, int.MaxValue));
    }

    public override void StartAction(bool replicated)
	{
        base.StartAction(replicated);
    }

    public override void Tick()
    {
        base.Tick();
        
        if(Effect != null)
        {
            // The counter carries fractions from tick to tick: at 30 per second with a 0.02 s
            // fixed step it gains 0.6 per tick, so a tracer comes out about every other tick.
            emissionCounter += EmissionRate * Time.fixedDeltaTime;

            while(emissionCounter > 1.0f)
            {
                emissionCounter -= 1.0f;

                Vector3 targetPosition = CalculateAim(false);
                // One angle is drawn uniformly within plus or minus half the cone (a 10 degree
                // cone gives -5 to +5 degrees), converted to radians, and applied about X, Y and Z
                // in turn.
                float randomAngle = ((float)(numberGenerator.NextDouble() * AimErrorConeAngle - (AimErrorConeAngle * 0.5f))) * Mathf.Deg2Rad;
                Vector3 targetOffset = (targetPosition - transform.position).normalized * Range;
                targetOffset = targetOffset.RotateX(randomAngle).RotateY(randomAngle).RotateZ(randomAngle);
                Vector3 aimDir = targetOffset.normalized;
                // Without a valid hit, the tracer goes to the point at full Range.
                Vector3 aimLocation = transform.position + targetOffset;
                RaycastHit[] hits = Physics.RaycastAll(transform.position, aimDir, Range);

                if (hits != null)
                {
                    // Sorting is needed because RaycastAll returns its hits in no guaranteed
                    // order.
                    System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                    for (int i = 0; i < hits.Length; i++)
                    {
                        if (hits[i].collider != null && hits[i].collider.gameObject != null)
                        {
                            CollisionComponent collision = CollisionComponent.GetRootCollisionComponent(hits[i].collider.gameObject);

                            if(collision == null)
                                continue;

                            if(collision.gameObject == Component.gameObject)
                                continue;

                            // The hits are sorted by distance, so this takes the nearest valid hit.
                            aimLocation = hits[i].point;
                            break;
                        }
                    }
                }

                if (Effect != null)
                {
                    // The tracer is placed EffectOffset units past the aim point along the shot
                    // direction.
                    Effect.SpawnTracer(aimLocation + aimDir * EffectOffset);
                }
            }
        }
    }
}
