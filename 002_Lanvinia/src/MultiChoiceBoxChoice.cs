/*
 * One row of a MultiChoiceBox: it keeps its index, a localized caption and an unlocalized value,
 * fades both labels to the highlight colour on hover, and forwards tooltip and click events to the
 * owning box with its index.
 */
using UnityEngine;
using PRIVIVAN;
using DSA.Table;
using PRIVIVAN.Model;

public class MultiChoiceBoxChoice : MonoBehaviour {
	public MultiChoiceBox mcb;
	
	public UILabel lblCaption;
	public UILabel lblValue;
	public Color defaultColor;
	public Color highlightColor;
	
	int internalId;
	
	TweenColor c1;
	TweenColor c2;
	
	// Use this for initialization
	void Start () {
	}
	
	public void setData(int id, string cap, string val = "") {
		internalId = id;
		lblCaption.text = LanveLio.Loca(cap);
		lblValue.text = val;
	}
	
	public void OnHover(bool isIn) {
		Color c = defaultColor;
		if (isIn) {
			c = highlightColor;
		}
		c1 = TweenColor.Begin(lblCaption.gameObject, 0.2f, c );
    	c2 = TweenColor.Begin(lblValue.gameObject,0.2f,c );
	}
	
	public void resetHover() {
		Color c = defaultColor;
		// Running tweens are stopped first so they cannot overwrite the reset colour.
		if(c1 != null) {
		    c1.enabled = false;
		}
		if(c2 != null) {
		    c2.enabled = false;
		}
   		lblCaption.color = c;
    	lblValue.color = c;   	
	}
	
	public void OnTooltip(bool isIn) {
		mcb.OnTooltip(internalId, isIn);
	}
	
	public void OnClick() {
		mcb.OnClick(internalId);
	}
}
