/*
 * A map marker tied to a game object. SetSource keeps a soft reference to the object and finds the
 * first component on it or its children that can fill an info panel. PopulateInfoPanel then hands
 * panels to that component. A right click is passed on to the map screen, and subclasses add their
 * own display after calling the base SetSource.
 */
using UnityEngine;

public class UIMapIndicator : MonoBehaviour, IDisplayInfoPanel
{
    #region Fields
    /// <summary>
    /// The first IDisplayInfoPanel found on the source. It stays null if none exists.
    /// </summary>
    private IDisplayInfoPanel panelTarget;
    #endregion

    #region Properties
    public SoftReference<GameObject> Source { get; private set; }
    #endregion

    #region Functions
    /*/ Unity Functions /*/
  	private void OnClick()
  	{
        // -2 is the right mouse button
        if(enabled && UICamera.currentTouchID == -2)
        {
            UIScreen_Map screen = UIService.Instance.GetScreen<UIScreen_Map>();
            if(screen != null)
            {
                screen.OnClickedMap();
            }
        }
  	}
    /*/ Public Interface /*/
    public virtual void SetSource(GameObject source)
    {
        if(source != null)
        {
            // A null source keeps the previous Source and panel target.
            Source = SoftReferenceService.Instance.GetSoftRef(source);
            foreach(MonoBehaviour behaviour in source.GetComponentsInChildren<MonoBehaviour>())
            {
                // Components are checked in the order GetComponentsInChildren returns them. The
                // loop stops at the first match.
                panelTarget = behaviour as IDisplayInfoPanel;

                if(panelTarget != null)
                {
                    break;
                }
            }
        }
    }
    public virtual void PopulateInfoPanel(UIInfoPanel panel)
    {
        if(panelTarget != null)
        {
            panelTarget.PopulateInfoPanel(panel);
        }
    }
    #endregion
}
