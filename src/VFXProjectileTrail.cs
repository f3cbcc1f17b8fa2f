using UnityEngine;

/// <summary>
/// A projectile's trail. Once detached from its projectile it stops emitting, lets its particles
/// die out for DetachedLifetime seconds, then is recycled.
/// </summary>
public class VFXProjectileTrail : MonoBehaviour
{
	public float DetachedLifetime = 1.0f;

	void OnEnable()
	{
		// A trail taken back from the pool emits again
		SetEmission(true);
	}

	void OnDisable()
	{
		CancelInvoke("Remove");
	}

	public void Detach()
	{
		transform.parent = GameManager.Instance.SpawnedObjectContainer.transform;
		SetEmission(false);
		Invoke("Remove", DetachedLifetime);
	}

	private void SetEmission(bool enabled)
	{
		foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
		{
			system.enableEmission = enabled;
		}
	}

	private void Remove()
	{
		GameManager.Instance.DestroyOrRecycleObject(gameObject);
	}
}
