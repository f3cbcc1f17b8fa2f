/*
 * Singleton light that turns from the world origin toward the local player's entity at a fixed
 * downward pitch. It dims as that entity moves away from the origin, and blends its original color
 * toward an optional tint.
 */
using System.Xml.Serialization;
using UnityEngine;

public class Sunlight : MonoBehaviour
{
	public FloatRange IntensityRange;
    public float DownwardAngle = 25;

    private Color defaultColor;
    private Color activeTint;
    private float activeTintStrength;

    public static Sunlight Instance { get; private set; }

	void Awake()
	{
		Sunlight.Instance = this;

        // The color read here is the base that SetTint blends from and that a zero strength
        // returns to.
        this.defaultColor = this.light.color;
	}

    public void SetTint(Color tint, float strength)
    {
        this.activeTint = tint;
        // The tint keeps the default alpha, so only RGB is blended.
        this.activeTint.a = this.defaultColor.a;
        this.activeTintStrength = Mathf.Clamp(strength, 0, 1);
    }

	void Update()
	{
		if (PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null)
		{
            Quaternion lookRot = Quaternion.LookRotation(PlayerService.Instance.LocalPlayer.Controlled.transform.position);
            this.transform.rotation = Quaternion.Euler(this.DownwardAngle, lookRot.eulerAngles.y, lookRot.eulerAngles.z);

			// Example: a WorldWidth of 1000 with the entity 250 from the origin gives 1 - 250 /
			// 500 = 0.5, halfway through IntensityRange.
			float distPercent = 1f - PlayerService.Instance.LocalPlayer.Controlled.transform.position.magnitude / (GameWorldService.Instance.WorldWidth * 0.5f);
			this.light.intensity = Mathf.Lerp(this.IntensityRange.Minimum, this.IntensityRange.Maximum, distPercent);
		}

        if (this.activeTintStrength > 0)
        {
            this.light.color = Color.Lerp(this.defaultColor, this.activeTint, this.activeTintStrength);
        }
        else
        {
            this.light.color = this.defaultColor;
        }
	}
}
