using UnityEngine;

public class MinimapResizer : MonoBehaviour {
	/// <summary>
	/// ls starts at 0 and targetSize at 170, so the first Update always applies the sizes.
	/// </summary>
	private int lastW= 0;
	private int lastH= 0;
	private int ls;
	private int ltbp;
	private int ltrp;
	public int targetSize = 170;
	public int targetXPixel = 535;
	public int targetYPixel = 39;
	KGFMapSystem mapsys;
	
	void Start() {
		mapsys =GetComponent<KGFMapSystem>();
	}
	// Update is called once per frame
	void Update () {
		// only recalc on change
		if(mapsys != null)
		if(((Screen.width != lastW) || (Screen.height != lastH)) 
		   ||( (ls !=targetSize) || (ltbp !=targetYPixel || ltrp !=targetXPixel))
		   ){
			ls = targetSize;
			ltbp = targetYPixel;
			ltrp = targetXPixel;
			lastW = Screen.width;
			lastH = Screen.height;

			// transform target pixel and modifier if ratio is off to relative (0 - 1)
			int vmargin_bottom = targetYPixel;
			// With height 1080 and size 170, margin is 910: bottom 39/910 ≈ 0.043, side 535/910 ≈
			// 0.588, size 170/1080 ≈ 0.157.
			int margin = Screen.height - targetSize; // if image doesn't store both apects, but only horizontal, then it would be wiser to compare margin with Screen.width
			// are somehow inverted
			mapsys.SetMinimapVerticalMargin(vmargin_bottom*1.0f/margin);
			mapsys.SetMinimapHorizontalMargin(ltrp*1.0f/margin);
			mapsys.SetMinimapSize(targetSize*1.0f/Screen.height);
		}
	}
}
