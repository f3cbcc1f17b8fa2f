/*
 * Marks a player ship on the map, labels it with the player's name, and turns the ship sprite
 * every physics step to match the ship's heading on the world's horizontal plane.
 */
using UnityEngine;

public class UIMapIndicator_Player : UIMapIndicator
{
    #region Fields
    public UILabel Label;
    public UISprite Ship;
    #endregion

    #region Functions
    /*/ Unity Functions /*/
    private void FixedUpdate()
    {
        GameObject controlled = Source.GetObject();
        if(controlled != null)
        {
            Vector3 axis = new Vector3(0, 0, 1);
            Vector3 forward = controlled.transform.forward;
            // The vertical part is dropped so only the heading on the horizontal plane counts.
            forward.y = 0;
            forward.Normalize();

            // The cross product's y equals the heading's x, so it tells which side of world +Z the
            // ship faces. Vector3.Angle is unsigned, 0 to 180, and this supplies the sign.
            Vector3 dir = Vector3.Cross(axis, forward);
            if(dir.y > 0)
            {
                // Facing +X gives an angle of 90, and the sprite turns to -90 about Z.
                Ship.transform.localRotation = Quaternion.Euler(0, 0, -Vector3.Angle(axis, forward));
            }
            else
            {
                Ship.transform.localRotation = Quaternion.Euler(0, 0, Vector3.Angle(axis, forward));
            }
        }
    }
    /*/ Public Interface /*/
    // Sets the info for this indicator using the source transform
    public override void SetSource(GameObject source)
    {
        base.SetSource(source);

        if(source != null)
        {
            PlayerControllerComponent controlled = source.GetComponent<PlayerControllerComponent>();
            if(controlled != null && controlled.Player != null && Label != null)
            {
                Label.text = controlled.Player.PlayerName;
            }
        }
    }
    #endregion
}
