/*
 * Adds aiming to special actions. It works out a world point from the owner's facing, from the
 * controller's target (optionally led by its velocity), or from the mouse cursor projected onto a
 * horizontal plane. For target-based modes it also records the target object. CalculateAim stores
 * its results in cachedAimLocation and cachedTarget, which subclasses read after calling it. For
 * networking, the starting side writes the aim point and target ID, the receiver keeps them in the
 * replicated fields, and a later CalculateAim(true) copies them into the cached ones.
 * ShouldAIStart limits AI use by target kind, distance band and facing angle.
 */
using UnityEngine;

//create an ability that launches a projectile.
public class SpecialAction_Aimed : SpecialAction
{
    public enum ESpecialActionAimType
    {
        OwnerRotation,
        ToTargetLocation,
        ToTargetFutureLocation,
        ToMouseLocation
    }
    
    public enum EAITargetRestriction
    {
        AllTargets,
        StationsOnly,
    }

    [Tooltip("Specifies how the ability is aimed.")]
    public ESpecialActionAimType AimType;
    
    [Tooltip("If launching a projectile, the speed that is starts with.")]
	public float ProjectileVelocity;
	
    [Tooltip("The range of the projectile or attack.")]
	public float Range;
    
    [Tooltip("The AI won't start the action until it is within this min and max range of the target.")]
    public FloatRange AIStartRange;

    [Tooltip("The AI won't start the action unless its target is within this angle in front of it.")]
    public float AIAngleToTarget;

    [Tooltip("Override for AI aim type.")]
    public ESpecialActionAimType AIAimType;

    [Tooltip("Specifies what type of targets the AI can use this ability on.")]
    public EAITargetRestriction AITargetRestriction;

    /// <summary>
    /// Set by CalculateAim only in the target-based modes; the other modes leave the previous
    /// target in place.
    /// </summary>
    protected SoftReference<GameObject> cachedTarget;
    protected Vector3 cachedAimLocation;

    /// <summary>
    /// Filled by ReadNetworkStartData and used only when CalculateAim is called with replicated set
    /// to true.
    /// </summary>
    private SoftReference<GameObject> replicatedTarget;
    private Vector3 replicatedAimLocation;

    public override void PopulateInfoPanel(UIInfoPanel panel)
	{
        base.PopulateInfoPanel(panel);

        UIInfoPanel_Ability abilityPanel = panel as UIInfoPanel_Ability;

		if(abilityPanel != null)
		{
            if(Range > 0 && !InfoPanelIgnoreStatList.Contains("Range"))
            {
                abilityPanel.AddStat("Range", Range.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
            }

            if(abilityPanel.TargetDescription != null)
            {
                // The text follows AimType; AIAimType has no effect on the panel.
                switch(AimType)
                {
                    case ESpecialActionAimType.OwnerRotation:
                        abilityPanel.TargetDescription.text = "Forward Aim: launches out of the front of your ship.";
                        break;
                    case ESpecialActionAimType.ToMouseLocation:
                        abilityPanel.TargetDescription.text = "Mouse Aim: launches towards your mouse cursor.";
                        break;
                    case ESpecialActionAimType.ToTargetLocation:
                        abilityPanel.TargetDescription.text = "Target Aim: launches towards your current target.";
                        break;
                    case ESpecialActionAimType.ToTargetFutureLocation:
                        abilityPanel.TargetDescription.text = "Predicted Target Aim: launches towards where your current target is heading.";
                        break;
                }
            }
		}
	}

	public override bool ShouldAIStart()
	{
		AIControllerComponent ai = Component.gameObject.GetComponent<AIControllerComponent>();

		// The AI needs an AIControllerComponent with a live target.
		if(ai == null || ai.Target.GetObject() == null)
			return false;

        GameObject target = ai.Target.GetObject();
        
        if(target == null)
            return false;

        switch(AITargetRestriction)
        {
            // StationsOnly accepts only targets that carry an SSPieceComponent.
            case EAITargetRestriction.StationsOnly:
                if(target.GetComponent<SSPieceComponent>() == null)
                {
                    return false;
                }
                break;
        }

		Vector3 targetVec = target.transform.position-gameObject.transform.position;
		float distanceToTarget = targetVec.magnitude;
		
        // Both ends of the band are inclusive: with a band of 10 to 50, targets at 60 or 5 fail
        // and a target at 50 passes.
        if(distanceToTarget > AIStartRange.Maximum || distanceToTarget < AIStartRange.Minimum)
			return false;
		
        // Angle in degrees between the AI's facing and the direction to the target; with
        // AIAngleToTarget set to 20, a target 30 degrees off to the side is rejected.
        float angle = Vector3.Angle(ai.GetFacing(), targetVec.normalized);

        if(AIAngleToTarget > 0.0f && angle > AIAngleToTarget)
		{
			return false;
		}

		return base.ShouldAIStart();
	}
	
	public override bool CanStart(bool replicated)
	{
		if(base.CanStart(replicated)==false)
			return false;

		return true;
	}

    protected Vector3 CalculateAim(bool replicated)
    {
        GameObject target = null;

        // Without an owner object nothing is recomputed, and the last cached aim point is
        // returned.
        if(Component != null && Component.gameObject != null)
        {
            ESpecialActionAimType kind = isAIAction ? AIAimType : AimType;

            switch(kind)
            {
                case ESpecialActionAimType.OwnerRotation:
                {
                    if(replicated == true)
                    {
                        cachedAimLocation = replicatedAimLocation;
                    }
                    else
                    {
                        // No target is needed here: the aim is a point 10000 units ahead along the
                        // owner's forward, measured from this action's own position.
                        cachedAimLocation = gameObject.transform.position + Component.gameObject.transform.forward * 10000.0f;
                    }
                    break;
                }
                case ESpecialActionAimType.ToTargetLocation:
                {
                    if(replicated == true)
                    {
                        // A replicated start reuses the target sent by the starting side rather
                        // than the local controller's, so both sides aim at the same object.
                        cachedTarget = replicatedTarget;
                    }
                    else
                    {
                        ControllerComponent controller = Component.GetComponent<ControllerComponent>();

                        if (controller != null)
                        {
                            cachedTarget = controller.Target;
                        }
                    }

                    // With no live target, the aim falls back to the far forward point.
                    target = cachedTarget.GetObject();

                    if (target != null)
                    {
                        cachedAimLocation = target.transform.position;
                    }
                    else
                    {
                        cachedAimLocation = gameObject.transform.position + Component.gameObject.transform.forward * 10000.0f;
                    }

                    break;
                }
                case ESpecialActionAimType.ToTargetFutureLocation:
                {
                    if(replicated == true)
                    {
                        cachedTarget = replicatedTarget;
                    }
                    else
                    {
                        ControllerComponent controller = Component.GetComponent<ControllerComponent>();

                        if (controller != null)
                        {
                            cachedTarget = controller.Target;
                        }
                    }
                    
                    target = cachedTarget.GetObject();

                    if (target != null)
                    {
                        if (target.rigidbody != null)
                        {
                            // Lead the target by the time a projectile needs to cross the current
                            // distance. At 100 units with ProjectileVelocity 50 the lead is 2
                            // seconds, so a target moving at (10,0,0) is aimed at 20 units further
                            // along x. A velocity of zero aims at the target's current position.
                            float timechange = 0.0f;
                            //there is a projectile, so factor in how long it takes the bullet to get to the target
                            if(ProjectileVelocity > 0.0f)
                            {
                                timechange = (target.transform.position-gameObject.transform.position).magnitude/ProjectileVelocity;
                            }
                            
                            cachedAimLocation = target.transform.position + target.rigidbody.velocity * timechange;
                        }
                        else
                        {
                            // Targets without a rigidbody are aimed at where they are now.
                            cachedAimLocation = target.transform.position;
                        }
                    }
                    else
                    {
                        cachedAimLocation = gameObject.transform.position + Component.gameObject.transform.forward * 10000.0f;
                    }
                    break;
                }
                case ESpecialActionAimType.ToMouseLocation:
                {
                    if (replicated == true)
                    {
                        cachedAimLocation = replicatedAimLocation;
                    }
                    else if (Camera.main)
                    {
                        // The cursor ray is intersected with a horizontal plane at the owner's
                        // height. If the ray misses, for example when it runs parallel to the
                        // plane, cachedAimLocation keeps its previous value.
                        Plane plane = new Plane(Vector3.up, Component.gameObject.transform.position);
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        
                        float dist;
                        
                        if (plane.Raycast(ray, out dist) == true)
                        {
                            cachedAimLocation = ray.GetPoint(dist);
                        }
                    }
                    break;
                }
            }
        }

        // Callers may ignore the return value and read the cached fields instead.
        return cachedAimLocation;
    }

    public override void WriteNetworkStartData(Lidgren.Network.NetOutgoingMessage msg)
    {
        if(msg != null)
        {
            // A client recomputes its own aim before sending; the server sends whatever its last
            // CalculateAim stored.
            if(NetworkService.Instance.IsServer == false)
            {
                CalculateAim(false);
            }

            // The layout is x, y and z floats followed by a uint target network ID;
            // ReadNetworkStartData reads the same order, so both must change together.
            msg.Write(cachedAimLocation.x);
            msg.Write(cachedAimLocation.y);
            msg.Write(cachedAimLocation.z);

            bool writtenTarget = false;
            GameObject target = cachedTarget.GetObject();

            if (target != null)
            {
                NetworkComponent targetNetworkComponent = target.GetComponent<NetworkComponent>();

                if(targetNetworkComponent != null)
                {
                    msg.Write(targetNetworkComponent.NetworkID);
                    writtenTarget = true;
                }
            }

            if(writtenTarget == false)
            {
                // Zero is written when there is no target or the target has no NetworkComponent.
                msg.Write((uint)0);
            }
        }
    }
    
    //override to read network data if needed
    public override void ReadNetworkStartData(Lidgren.Network.NetIncomingMessage msg)
    {
        if(msg != null)
        {
            // C# evaluates the arguments left to right, so the three reads fill x, y and z in the
            // order they were written.
            replicatedAimLocation = new Vector3(msg.ReadFloat(),msg.ReadFloat(),msg.ReadFloat());
            
            uint networkID = msg.ReadUInt32();
            // An ID that resolves to no live object clears the replicated target.
            NetworkComponent networkObj = NetworkService.Instance.GetNetworkObject(networkID);

            if(networkObj != null && networkObj.gameObject != null)
            {
                replicatedTarget = SoftReferenceService.Instance.GetSoftRef(networkObj.gameObject);
            }
            else
            {
                replicatedTarget.Clear();
            }
        }
    }
}
