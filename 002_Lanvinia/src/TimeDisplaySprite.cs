/*
 * Shows a time of day by moving a UITexture's UV window across a sprite sheet of frames laid out
 * in a grid.
 */
using PRIVIVAN.Model;
using UnityEngine;

public class TimeDisplaySprite : TimeDisplayElement {
	public int width;
	public int height;
	public int basewidth;
	public int baseheight;
	public float leftoffset;
	public UITexture tgt;

	/// <summary>
	/// Frames run row by row; for example 1024×512 with 256×128 frames gives 4×4 = 16, so
	/// timeFraction 0.5 picks frame 8, at column 0 and row 2, so offsets 0 and 0.5.
	/// </summary>
	protected override void SetTimeInternal(float t) {
		int framex = width / basewidth;
		int framey = height / baseheight;
		float altx = 1f / framex;
		float alty = 1f / framey;
		var ct = new DSATime(t);
		t = ct.timeFraction;
		int ff = Mathf.FloorToInt(t * (framey * framex));
		float movex = (ff % framex) * altx;
		float movey = (ff / framex) * alty;
		var r = tgt.uvRect;
		tgt.uvRect = new Rect(movex + leftoffset, movey, r.width, r.height);
	}

}
