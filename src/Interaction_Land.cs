/*
 * Toggles landing for the player's controlled ship. If a descent can start and the ship is within
 * the landing cone of this object's landing area, a descent begins; otherwise, if an ascent can
 * start, that begins. Only the server changes movement state. The checks also run on the client so
 * the local player can be told when out of range.
 */
using UnityEngine;

public class Interaction_Land : Interaction
{
    public override void StartInteraction(Player player)
    {
        if (Component != null && player != null && player.Controlled != null)
        {
            MovementComponent_Complex_Ship moveComponent = player.Controlled.GetComponent<MovementComponent_Complex_Ship>();
            if (moveComponent != null)
            {
                if (moveComponent.CanStartLandingDescent())
                {
                    LandingAreaComponent landingArea = Component.GetComponent<LandingAreaComponent>();
                    if (landingArea != null)
                    {
                        // When the ship is out of range, only the local player is told, through a
                        // red quick message on the HUD.
                        if (landingArea.IsInValidLandingPosition(player.Controlled.gameObject))
                        {
                            if (NetworkService.Instance.IsServer)
                            {
                                moveComponent.StartLandingDescent(landingArea);
                            }
                        }
                        else
                        {
                            if (player.IsLocalPlayer)
                            {
                                UIScreen_HUD screen = UIService.Instance.GetScreen<UIScreen_HUD>();
                                UIQuickMessage message = screen.CreateQuickMessage(screen.QuickMessage.gameObject);
                                if (message != null)
                                {
                                    message.Label.text = "Not in range";
                                    message.Label.color = Color.red;
                                }
                            }
                        }
                    }
                }
                else if (moveComponent.CanStartLandingAscent())
                {
                    // Ascent needs no landing area check.
                    if (NetworkService.Instance.IsServer)
                    {
                        moveComponent.StartLandingAscent();
                    }
                }
            }
        }
    }
}
