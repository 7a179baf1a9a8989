/*
 * Lays out this object's child transforms in a grid sized by their widget bounds. Reposition
 * gathers the children (only active ones when hideInactive is set, name-sorted when sorted is set)
 * and places them with RepositionVariableSize. It then marks a CraftyDraggablePanel's bounds for
 * recalculation, or constrains to a UIPanel; Start looks both up only when keepWithinPanel is set.
 * A call made before Start only sets repositionNow, which LateUpdate then acts on.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Table like NGUI's UITable: lays the children out in rows of `columns` (0: one row), each
/// sized by its widgets, padding around each. CSUITable lays them out its own way.
/// </summary>
public class MyUITable : MonoBehaviour {
	public enum Direction {
		Downward,
		Upward
	}

	public int columns = 0;
	public Direction direction = Direction.Downward;
	public Vector2 padding = Vector2.zero;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool repositionNow = false;
	public bool keepWithinPanel = false;

	protected UIPanel mPanel;
	protected CraftyDraggablePanel mDrag;
	protected bool mStarted = false;

	public static int SortByName(Transform a, Transform b) {
		return string.Compare(a.name, b.name);
	}

	protected virtual void RepositionVariableSize(List<Transform> children) {
		float x = 0f, y = 0f, rowHeight = 0f;
		for (int i = 0; i < children.Count; i++) {
			Transform t = children[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			// The bounds are in the child's own space, so they are scaled to match positions in
			// the table's space.
			b.min = Vector3.Scale(b.min, t.localScale);
			b.max = Vector3.Scale(b.max, t.localScale);
			Vector3 pos = t.localPosition;
			// Subtracting b.min.x puts the child's left edge at x plus padding. For example, with
			// x 0, padding.x 2 and bounds from -5 to 5, pos.x is 7, so the edge lands at 2 and the
			// next x is 14.
			pos.x = x - b.min.x + padding.x;
			// Downward puts the top edge padding below -y; upward puts the bottom edge padding
			// above y.
			pos.y = direction == Direction.Downward ? -y - b.max.y - padding.y : y - b.min.y + padding.y;
			t.localPosition = pos;
			x += b.size.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, b.size.y);
			// A row ends after every columns-th child and takes its tallest child's height. With
			// columns at 0, everything stays in one row.
			if (columns > 0 && (i + 1) % columns == 0) {
				x = 0f;
				y += rowHeight + padding.y * 2f;
				rowHeight = 0f;
			}
		}
	}

	public virtual void Reposition() {
		if (!mStarted) {
			repositionNow = true;
			return;
		}
		List<Transform> children = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf) children.Add(t);
		if (sorted) children.Sort(SortByName);
		if (children.Count > 0) RepositionVariableSize(children);
		if (mDrag != null) mDrag.UpdateScrollbars(true);
		else if (mPanel != null) mPanel.ConstrainTargetToBounds(transform, true);
	}

	void Start() {
		mStarted = true;
		if (keepWithinPanel) {
			mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			mDrag = NGUITools.FindInParents<CraftyDraggablePanel>(gameObject);
		}
		Reposition();
	}

	void LateUpdate() {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}
}
