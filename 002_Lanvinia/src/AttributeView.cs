/*
 * Shows one integer attribute as a number, a signed difference from a base value and a progress
 * bar between lowerLimit and upperLimit. SetValue updates all three at once. On tooltip hover the
 * component highlights entries matching dataID in the character screen's header, base values,
 * skills and spells panels, and shows a localized description. Highlight tweens the caption colour
 * and can append a count.
 */
using System;
using UnityEngine;
using PRIVIVAN.Model;

public class AttributeView : MonoBehaviour {

	public UILabel currentValue, caption, deltaValue;

	public string dataID;
	public string locaID;

	public UISlider progressBar;
	public int lowerLimit, upperLimit;

	public Color defaultProgress = Color.white;
	public Color aboveProgress = Color.green;
	public Color belowProgress = Color.red;

	public Color deltaHigher = Color.green;
	public Color deltaLower = Color.red;
	
	public Color normalColor = Color.white;
	public Color highlightColor = Color.magenta;

	UISprite barSprite;

	string captext;

	/// <summary>
	/// Only written through showbase; it picks which of the two tooltip texts OnTooltip builds.
	/// </summary>
	bool _showbase;
	public bool showbase { 
		set {
			_showbase = value;
		}
	}

	void OnLocalize (LanveLio loc) {
		caption.text = loc.Get(locaID);
	}
	void Awake () {
		this.OnLocalize(LanveLio.instance);
	}

	void Start()
	{
		// Taken in Start, after the inspector and Awake have run, so Highlight can tween back to
		// the label's own colour.
		normalColor = caption.color;
	}

	int currentValueData;
	public void SetValue(int cval) { SetValue(cval, cval); }
	public void SetValue(int cval, int baseval) {
		currentValueData = cval;
		currentValue.text = cval.ToString();
		int delta = cval - baseval;
		// The format's three sections give "+3" for 3, "-3" for -3 and an empty text for zero; for
		// example cval 12 with baseval 9 gives "+3" in deltaHigher.
		deltaValue.text = delta.ToString("+#;-#;");
		if (delta>0) {
            deltaValue.color = deltaHigher;
        } else if (delta<0) {
            deltaValue.color = deltaLower;
		} else {
			// On zero the colour is left as it was; only the text is cleared.
			deltaValue.text = String.Empty;
		}

		// Example: lowerLimit 0, upperLimit 20 and cval 25 give 1.25, which shows a full bar in
		// aboveProgress; cval 10 gives 0.5 in defaultProgress.
		float progress = (cval - lowerLimit * 1f) / (upperLimit - lowerLimit * 1f);
        if(barSprite == null) {
 			barSprite = progressBar.foreground.GetComponent<UISprite>();
		}
        
		if(progress > 1f) {
			progressBar.sliderValue = 1f;
			barSprite.color = aboveProgress;
		} else if (progress < 0f) {
			// A value below the range also fills the whole bar, so only belowProgress tells it
			// apart from an overflow.
			progressBar.sliderValue = 1f;
			barSprite.color = belowProgress;

		} else {
			progressBar.sliderValue = progress;
			barSprite.color = defaultProgress;
		}
	}

	void OnTooltip(bool isin) {
		if(isin) {
			CharacterScreen.mInst.header.HighlightByAttribute(dataID);
			CharacterScreen.mInst.basevals.HighlightByAttribute(dataID);
			CharacterScreen.mInst.skills.HighlightByAttribute(dataID);
			CharacterScreen.mInst.spells.HighlightByAttribute(dataID);

			LanveLio loca = LanveLio.instance;
			String sayit = string.Empty;
			if(_showbase) {
				sayit = loca.Get("chartext_posattr_gen", loca.Get(locaID+"_desc"));
			} else {
				sayit = loca.Get(locaID+"_desc", currentValueData, upperLimit);
			}
			// The tooltip is skipped when the looked-up description equals its own key.
			if(sayit != locaID+"_desc") {
			   UICraftyTooltip.ShowText(loca.Get(locaID), sayit);
			}
		
		} else {
			// An empty ID clears the highlights in all four panels, and empty texts hide the
			// tooltip.
			CharacterScreen.mInst.header.HighlightByAttribute(string.Empty);
			CharacterScreen.mInst.basevals.HighlightByAttribute(string.Empty);
			CharacterScreen.mInst.skills.HighlightByAttribute(string.Empty);
			CharacterScreen.mInst.spells.HighlightByAttribute(string.Empty);
			UICraftyTooltip.ShowText(string.Empty, string.Empty);
		}
	}

	public void Highlight(bool doit, int cnt=1) {
		Color dest = doit? highlightColor : normalColor;
		if(caption.color != dest) {
			TweenColor.Begin(caption.gameObject, 0.2f, dest);
		}
		// With doit and cnt 2, the caption reads the localized name followed by " (2)".
		if(doit && cnt > 0) {
			caption.text = (LanveLio.Loca(locaID) + " ("+ cnt +")");
		} else {
			caption.text = LanveLio.Loca(locaID);
		}
	}
}
