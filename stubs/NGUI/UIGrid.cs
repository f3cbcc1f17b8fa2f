// Stand-in for the NGUI user interface library: layout containers place their children's local positions, nothing is drawn. Written for this project from its callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its active children out left to right in cells, in child order. A child taken out with
/// RemoveChild stays parented but leaves the layout.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	private readonly List<Transform> removed = new List<Transform>();

	private void Start() { Reposition(); }

	public void AddChild(Transform child)
	{
		child.parent = transform;
		Reposition();
	}

	public void RemoveChild(Transform child)
	{
		removed.Add(child);
		Reposition();
	}

	/// <summary>The children in the layout: active and not taken out, in child order.</summary>
	public List<Transform> GetChildList()
	{
		removed.RemoveAll(t => t == null || t.parent != transform);
		List<Transform> list = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf && !removed.Contains(child)) list.Add(child);
		}
		return list;
	}

	public void Reposition()
	{
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++) list[i].localPosition = new Vector3(i * cellWidth, 0f, list[i].localPosition.z);
	}
}

/// <summary>Stacks its active children top to bottom, each taking its widget's height.</summary>
public class UITable : MonoBehaviour
{
	private void Start() { Reposition(); }

	public void Reposition()
	{
		float y = 0f;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(0f, y, child.localPosition.z);
			UIWidget widget = child.GetComponent<UIWidget>();
			y -= widget != null ? widget.height : 0;
		}
	}
}
