/*
 * Base AI behaviour: the controller binds each clone with SetComponent, then calls OnPushed,
 * OnUpdate on each AI tick, and OnPopped when the state is replaced or recycled.
 */
using UnityEngine;

public class AIState : PooledScriptableObject
{
	public AIControllerComponent Component { get; private set; }

	[HideInInspector]
	public float TimePushed;

	public virtual void SetComponent(AIControllerComponent component)
	{
		Component = component;
	}

	public virtual void OnPushed()
	{
	}

	public virtual void OnUpdate()
	{
	}

	public virtual void OnPopped()
	{
	}
}
