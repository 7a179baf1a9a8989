/*
 * Gives a label's relative size scaled by its local scale.
 */
using UnityEngine;

public class MeasureTools {	
	public static Vector2 LabelPixelSize(UILabel lbl)
	{
		Vector3 lblscale = lbl.cachedTransform.localScale;
		Vector2 relsize = lbl.relativeSize;
		return new Vector2(relsize.x*lblscale.x,relsize.y*lblscale.y);
	}
}
