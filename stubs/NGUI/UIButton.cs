// Stand-in for the NGUI user interface library: buttons hold their state, nothing is drawn. Written for this project from its callers.
using UnityEngine;

/// <summary>Holds the visual state of a clickable widget (its colour changes are not drawn).</summary>
public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public State state = State.Normal;

	public void SetState(State newState, bool instant) { state = newState; }
}

/// <summary>A button: holds its state and enabled flag.</summary>
public class UIButton : UIButtonColor
{
}
