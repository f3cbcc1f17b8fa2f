// Stand-in for the NGUI user interface library: widgets hold their values, nothing is drawn. Written for this project from its callers.
using UnityEngine;

/// <summary>Base of every drawn element: holds colour (with alpha) and size in pixels.</summary>
public class UIWidget : MonoBehaviour
{
	public Color color = new Color(1f, 1f, 1f, 1f);
	public int width = 100;
	public int height = 100;

	public float alpha { get { return color.a; } set { color.a = value; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }

	public void SetDimensions(int w, int h) { width = w; height = h; }
}

/// <summary>A sprite from an atlas; fillAmount is the filled fraction (bars, cooldowns).</summary>
public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	public float fillAmount = 1f;
}

/// <summary>A text label.</summary>
public class UILabel : UIWidget
{
	public string text = string.Empty;
}

/// <summary>A group of widgets faded together by alpha.</summary>
public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
}

/// <summary>A sprite sheet; holds nothing here, sprites are known only by name.</summary>
public class UIAtlas : MonoBehaviour
{
}
