/*
 * Keeps the effects applied to an object in a dictionary of soft references keyed by each effect's
 * instance ID. ApplyGameEffect instantiates a prefab, registers it, attaches it and runs its Init
 * and PostInit. An effect leaving through its own Recycle reports back through OnEffectCompleted
 * and is dropped. This component's Recycle instead tells each live effect that the owner is going,
 * then clears the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class to allow a gameobject to have debuffs/buffs/status effects applied to it.
/// </summary>
public class GameEffectComponent : GameComponent
{
    private Dictionary<int, SoftReference<GameEffect>> effects;

    protected override void Init()
    {
        base.Init();

        // Created in Init, so Init must run before ApplyGameEffect or OnEffectCompleted.
        effects = new Dictionary<int, SoftReference<GameEffect>>();
    }

    public override void Recycle()
    {
        base.Recycle();

        foreach(SoftReference<GameEffect> softRef in effects.Values)
        {
            GameEffect effect = softRef.GetObject();
            if (effect != null)
            {
                // OnComponentDestroyed clears the effect's link first, so the effect does not call
                // back into the dictionary during this loop.
                effect.OnComponentDestroyed();
            }
        }

        effects.Clear();
    }

    public void OnEffectCompleted(GameEffect effect)
    {
        if (effect != null)
        {
            effects.Remove(effect.GetInstanceID());
        }
    }

    /// <summary>
    /// Method to call to apply an effect to this game object. Note: pass in the PREFAB.
    /// </summary>
    public void ApplyGameEffect(GameEffect effectPrefab)
    {
        if (effectPrefab != null && effectPrefab.gameObject != null)
        {
            GameObject effectObj = GameManager.Instance.InstantiateGameObject(effectPrefab.gameObject, transform.position, transform.rotation, false);
            if(effectObj != null)
            {
                GameEffect effect = effectObj.GetComponent<GameEffect>();
                if(effect != null)
                {
                    effects.Add(effect.GetInstanceID(), SoftReferenceService.Instance.GetSoftRef<GameEffect>(effect));
                    effect.SetComponent(this);
                    // Init and PostInit are sent by message after attaching, so the effect's
                    // Duration timer starts from this moment.
                    effectObj.SendMessage("Init", SendMessageOptions.DontRequireReceiver);
                    effectObj.SendMessage("PostInit", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public void RemoveEffectsByType(GameEffect effectPrefab)
    {
        if (effectPrefab != null)
        {
            // Matching effects are collected first and destroyed afterwards, so any removal from
            // the dictionary happens after its enumeration ends.
            List<GameEffect> effectsOfType = new List<GameEffect>();
            foreach (SoftReference<GameEffect> softRef in effects.Values)
            {
                GameEffect gameEffect = softRef.GetObject();
                // Effects match when their game object's name equals the prefab's name.
                if(gameEffect != null && gameEffect.gameObject.name == effectPrefab.name)
                {
                    effectsOfType.Add(gameEffect);
                }
            }

            foreach (GameEffect effect in effectsOfType)
            {
                GameManager.Instance.DestroyOrRecycleObject(effect.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns the collection of effects this component has.
    /// </summary>
    public IEnumerable<GameEffect> GetEffects()
    {
        // Results are yielded lazily. Callers must not apply or remove effects while enumerating,
        // because changing a Dictionary during enumeration throws.
        foreach (SoftReference<GameEffect> softRef in effects.Values)
        {
            GameEffect effect = softRef.GetObject();
            if (effect != null)
            {
                yield return effect;
            }
        }
    }
}
