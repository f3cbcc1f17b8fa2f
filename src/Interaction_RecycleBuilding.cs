/*
 * Lets a player sell back a piece of their own space station for half its build cost. IsEnabled
 * limits this to pieces of the player's station. On the server, StartInteraction credits the
 * refund and destroys or recycles the piece; on the local player's side it plays the sounds.
 */
using UnityEngine;

public class Interaction_RecycleBuilding : Interaction
{
    private const float RefundPercentage = 0.5f;

    public AudioClip RecycleSound;

    private SSPieceComponent cachedPieceComponent;

    public override void Init()
    {
        base.Init();

        if (Component != null)
        {
            // Cached once for IsEnabled; StartInteraction looks the component up again instead.
            cachedPieceComponent = Component.GetComponent<SSPieceComponent>();
        }
    }

    public override bool IsEnabled(Player player)
    {
        return cachedPieceComponent != null && player != null && cachedPieceComponent.SpaceStation == player.SpaceStation;
    }

    public override void StartInteraction(Player player)
    {
        if (player != null && Component != null)
        {
            SSPieceComponent pieceComponent = Component.GetComponent<SSPieceComponent>();
            if (pieceComponent != null && pieceComponent.SpaceStation != null && pieceComponent.SpaceStation == player.SpaceStation)
            {
                if (NetworkService.Instance.IsServer)
                {
                    // The cast truncates, so a build cost of 75 refunds 37.
                    player.ModifyCredits((int)(pieceComponent.BuildCost * RefundPercentage));

                    GameManager.Instance.DestroyOrRecycleObject(Component.gameObject);
                }

                if (player.IsLocalPlayer && RecycleSound != null)
                {
                    NGUITools.PlaySound(RecycleSound);

                    if (player.GainedCreditsSound != null)
                    {
                        NGUITools.PlaySound(player.GainedCreditsSound);
                    }
                }
            }
        }
    }
}
