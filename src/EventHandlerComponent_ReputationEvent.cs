/*
 * On the server, applies a reputation event of the chosen category to each involved player's
 * relationship with one city. The city is either the one nearest the event or the one whose
 * faction owns the first spawned object tagged with SpawnedTag.
 */
using System;
using UnityEngine;

public class EventHandlerComponent_ReputationEvent : EventHandlerComponent
{
    public string SpawnedTag;
    public bool UseNearestCity;
    public ECityRelationshipCategory ReputationCategory;

    protected override void OnActivated()
    {
        base.OnActivated();

        if (NetworkService.Instance.IsServer && eventComponent != null)
        {
            SSManagerComponent ssManager = null;
            if (UseNearestCity)
            {
                ssManager = CityService.Instance.GetNearestCity(eventComponent.transform.position, true);
            }
            else
            {
                foreach (SoftReference<GameObject> softRef in eventComponent.Spawned)
                {
                    GameObject obj = softRef.GetObject();
                    if (obj != null)
                    {
                        GameEffectComponent effects = obj.GetComponent<GameEffectComponent>();
                        if (effects != null)
                        {
                            foreach (GameEffect effect in effects.GetEffects())
                            {
                                GameEffect_Tag tag = effect as GameEffect_Tag;
                                // A tagged object without a FactionComponent does not stop the
                                // search; later effects and objects are still checked.
                                if (tag != null && tag.Tags.Contains(SpawnedTag))
                                {
                                    FactionComponent faction = obj.GetComponent<FactionComponent>();
                                    if (faction != null)
                                    {
                                        ssManager = CityService.Instance.GetCityByFactionID(faction.FactionID);
                                        // Leaves the effect loop; the check below then leaves the
                                        // spawned-object loop, so the first match wins.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (ssManager != null)
                    {
                        break;
                    }
                }
            }

            // If no city is found, no reputation changes.
            if (ssManager != null)
            {
                // Modify the reputation
                foreach (Player player in eventComponent.GetInvolvedPlayers())
                {
                    // Players with no relationship to this city are skipped.
                    CityPlayerRelationship relationship = ssManager.GetPlayerRelationship(player);
                    if (relationship != null)
                    {
                        relationship.OnReputationEvent(ReputationCategory);
                    }
                }
            }
        }
    }
}
