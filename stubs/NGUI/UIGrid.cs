// Stand-in for the NGUI user interface library: layout containers place their children's local positions, nothing is drawn. Written for this project from its callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its active children out in cells, in child order: left to right (Horizontal) or top to
/// bottom (Vertical). A child taken out with RemoveChild stays parented but leaves the layout.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	private readonly List<Transform> removed = new List<Transform>();

	private void Start() { Reposition(); }

	public void AddChild(Transform child)
	{
		if (child == null) return;
		removed.Remove(child);
		child.parent = transform;
		Reposition();
	}

	public bool RemoveChild(Transform child)
	{
		if (child == null || child.parent != transform || removed.Contains(child)) return false;
		removed.Add(child);
		Reposition();
		return true;
	}

	/// <summary>The children taking part in the layout, in order.</summary>
	public List<Transform> GetChildList()
	{
		removed.RemoveAll(t => t == null || t.parent != transform);
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf && !removed.Contains(child)) list.Add(child);
		}
		return list;
	}

	public void Reposition()
	{
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
		{
			float z = list[i].localPosition.z;
			list[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(i * cellWidth, 0f, z) : new Vector3(0f, -i * cellHeight, z);
		}
	}
}

/// <summary>Stacks its active children top to bottom, each taking its widget's height plus padding.</summary>
public class UITable : MonoBehaviour
{
	public Vector2 padding = new Vector2(0f, 0f);

	private void Start() { Reposition(); }

	public void Reposition()
	{
		float y = 0f;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			UIWidget widget = child.GetComponent<UIWidget>();
			y -= padding.y;
			child.localPosition = new Vector3(padding.x, y, child.localPosition.z);
			y -= (widget != null ? widget.height : 0) + padding.y;
		}
	}
}
