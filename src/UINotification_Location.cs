/*
 * A notification whose action sends the local player's controlled object to the source's position,
 * then tries fast travel.
 */
using UnityEngine;

public class UINotification_Location : UINotification
{
    #region Functions
    /*/ Public Interface /*/
    public void OnSetCourse()
    {
        if(PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
        {
            GameObject _source = source.GetObject();
            if(_source != null)
            {
                Vector3 destination = _source.transform.position;
                // The destination is flattened onto the y = 0 plane.
                destination.y = 0;
                PlayerService.Instance.LocalPlayer.Controlled.OnMoveToPosition(destination);
                PlayerService.Instance.LocalPlayer.Controlled.AttemptFastTravel();
            }
        }

        // The notification closes whether or not a course was set.
        TransitionOff();
    }
    #endregion
}
