/*
 * Lays out this object's child transforms in a grid whose column widths and row heights come from
 * each child's measured widget bounds. Reposition gathers the children, can sort them by name or
 * by local x, can pin their local z, and then passes the list to RepositionVariableSize. That
 * method measures every cell in one pass and places them in a second. Until the base component has
 * started, Reposition only sets repositionNow so the layout runs later.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/CS/Table")]

public class CSUITable : MyUITable {

	public enum Sorttype
	{
		byName,
		byXposition
	}

	public Sorttype sorttype;
	public float fixedZ;
	/// <summary>
	/// Gap added after column i in place of a second padding.x; columns beyond the array's length
	/// use padding.x.
	/// </summary>
	public float[] columnPadRight;
	public bool fixZCoordinate = true;

	/// <summary>
	/// Never returns 0, so children with equal x are ordered as if a came after b.
	/// </summary>
	public static int SortByXPos (Transform a, Transform b) { return (a.localPosition.x < b.localPosition.x) ? -1 : 1; }

	public override void Reposition() {
		if (mStarted)  {
			Transform myTrans = transform;
			List<Transform> children = new List<Transform>();
			int i=0;
			while (i < myTrans.childCount)
			{
				Transform t = myTrans.GetChild(i);
				if ( (t!= null) )
				if( (!hideInactive) || t.gameObject.activeSelf ) 
				{	
					children.Add(t);
				}
				++i;
			}


			if (sorted) {
				if(sorttype == Sorttype.byName) {
				children.Sort(SortByName);
				} else {
				children.Sort (SortByXPos);
				}
			}
			// Sets z before layout; the later placement writes only x and y, so fixedZ survives.
			if(fixZCoordinate) {
				for(int k=0;k<children.Count;k++)
				{
					Vector3 lp = children[k].localPosition;
					lp.z = fixedZ;
					children[k].localPosition = lp;
				}
			}
			if (children.Count > 0) RepositionVariableSize(children);

			// Panel bounds are enforced only when there is no drag component; otherwise the
			// scrollbars are refreshed.
			if (mPanel != null && mDrag == null)
			{
				mPanel.ConstrainTargetToBounds(myTrans, true);
			}

			if (mDrag != null) mDrag.UpdateScrollbars(true);
		} else repositionNow = true;
	}
	protected override void RepositionVariableSize (List<Transform> children)
	{
		float x = 0f;
		float y = 0f;

		// Despite the names, cols counts grid rows (index r) and rows counts columns (index i): 5
		// children in 2 columns give bs[3,2]. With columns at 0 everything stays in one row.
		int cols = columns > 0 ? children.Count/columns + 1 : 1;
		int rows = columns > 0 ? columns : children.Count;

		Bounds[,] bs = new Bounds[cols, rows];
		Bounds[] bcs = new Bounds[rows];
		Bounds[] brs = new Bounds[cols];

		int i = 0, r=0;

		for (int ii = 0, cpt = children.Count; ii < cpt; ++ii)
		{
			Transform t = children[ii];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			Vector3 scale = t.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			bs[r,i] = b;
			bcs[i].Encapsulate(b);
			brs[r].Encapsulate(b);


			if (++i >= columns && columns > 0) 
			{
				i = 0;
				r++;
			}
		}

		i = 0;
		r = 0;

		for (int ii = 0, cpt = children.Count; ii < cpt; ++ii)
		{
			Transform t = children[ii];
			Bounds b = bs[r,i];
			Bounds bc = bcs[i];
			Bounds br = brs[r];
			float w = padding.x;
			Vector3 pos = t.localPosition;
			if(columnPadRight.Length > i) {
				w = columnPadRight[i];
			}
			// Together with the next line this reduces to x - bc.min.x + padding.x, so each cell's
			// left edge lines up with its column's left edge.
			pos.x = x + b.extents.x - b.center.x;
			pos.x += (b.min.x-bc.min.x) + padding.x;
			if (direction == Direction.Downward)
			{
				// Centres the child vertically within its row's height, below the running offset
				// y.
				pos.y = -y - b.extents.y - b.center.y;
				pos.y += ((b.max.y-b.min.y)-(br.max.y-br.min.y))*0.5f-padding.y;
			}
			else
			{
				pos.y = y + b.extents.y - b.center.y;
				pos.y += ((br.max.y-br.min.y)-(b.max.y-b.min.y))*0.5f+padding.y;
			}
			// Advances by the column's width plus padding.x plus the right pad chosen above.
			x += (bc.max.x-bc.min.x) + padding.x + w;
			t.localPosition = pos;

			if (++i >= columns && columns > 0)
			{   
				i = 0;
				r++;
				x = 0f;
				y += br.size.y + (padding.y * 2f);
			}
		}
	}
}
