using UnityEngine;

/// <summary>
/// Black cover raised while a game starts. Nothing else takes it down, so it holds for
/// HoldDuration seconds (long enough for the start delay and the HUD delay) and then goes off by
/// itself.
/// </summary>
public class UIScreen_BlackFade : UIScreen
{
	public float HoldDuration = 3.0f;

	public override void TransitionOn()
	{
		base.TransitionOn();

		CancelInvoke("EndFade");
		Invoke("EndFade", HoldDuration);
	}

	private void EndFade()
	{
		UIService.Instance.DeactivateScreen(this.GetType());
	}
}
