/*
 * Shows a modal window with a headline, a message and a vertical list of localized choices, and
 * reports the picked index to a callback. The static show methods fill and reveal the rows, then
 * size the background to fit, and rows are created only when needed and reused on later calls.
 * displayBackButton and setTooltipCallback must be called after show, because basicShow hides the
 * back button and clears the cancel and tooltip callbacks. Each row reports hover and click back
 * through its mcb reference together with its index.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;
using DSA.Table;
using PRIVIVAN.Model;
using System.Linq;

public class MultiChoiceBox : WindowControl {
	public static MultiChoiceBox mInst;

	public UILabel lblHeadline;
	public UILabel lblText;
	public UISprite spBackground;
	public GameObject btBack;
	public GameObject choiceGrid;
	public GameObject prefabSinglechoice;
	
	public delegate void ChoiceCallback(int id);
	public delegate void CancelCallback(bool isBack);
	public delegate string TooltipCallback(int id);
	ChoiceCallback choiceCb;
	CancelCallback cancelCb;
	TooltipCallback ttCb;
	
	List<MultiChoiceBoxChoice> mcbc;
	/// <summary>
	/// Number of rows currently shown; setHeight uses it.
	/// </summary>
	int viscount;
	
	// Use this for initialization
	void Start () {
		mInst = this;
		mcbc = new List<MultiChoiceBoxChoice>();
		viscount = 0;
	}
	
	void displayChoices(int which) {
		//add choices if not enough present
		if (mcbc.Count < which) {
			// Only missing rows are created, spaced 34 units apart; for example, with 3 rows
			// existing and 5 requested, rows 3 and 4 go to y -102 and -136.
			for (int i = mcbc.Count; i < which; i++) {
				GameObject obj = NGUITools.AddChild(choiceGrid,prefabSinglechoice);
				obj.transform.localPosition = new Vector3(0,i*(-34),-1);
				mcbc.Add(obj.GetComponent<MultiChoiceBoxChoice>());
				mcbc[mcbc.Count-1].mcb = this;
			}
		}
		
		//show/hide as needed
		for (int i = 0; i < mcbc.Count; i++) {
			// Extra rows are deactivated, not destroyed, and visible rows get their hover colour
			// reset.
			NGUITools.SetActive(mcbc[i].gameObject, (i < which));
			if (i < which) {
				mcbc[i].resetHover();
			}
		}
		viscount = which;
		
	}
	
	void setHeight() {
		Vector3 bgv = spBackground.transform.localScale;
		
		Vector2 textheight = MeasureTools.LabelPixelSize(lblText);
		// Example: 40 px of text gives 170, the back button adds 52 for 222, and 3 choices add 102
		// for a height of 324.
		float startheight = textheight.y + 130;
		if (btBack.activeSelf) {
			startheight += 52;
		}
		
		float choiceheight = viscount*34;
		
		bgv.y = startheight + choiceheight;
		spBackground.transform.localScale = bgv;
		
	}
	
	void basicShow(string headline, string message, ChoiceCallback okcb) {  
		//configure callbacks
		NGUITools.SetActive(btBack,false);
		
		lblHeadline.text = LanveLio.Loca(headline).ToUpper();
		lblText.text = LanveLio.Loca(message);
		choiceCb = okcb;
		
		cancelCb = null;
		ttCb = null;
		showWindow();
	}	
	
	void internalShow(string headline, string message, string[] choices, ChoiceCallback okcb) {
		displayChoices(choices.Length);
		for (int i = 0; i < choices.Length; i++) {
			mcbc[i].setData(i,choices[i],string.Empty);
		}
		basicShow(headline,message,okcb);
	}
	
	/// <summary>
	/// values is indexed alongside choices, so it must have at least as many entries.
	/// </summary>
	void internalShow(string headline, string message, string[] choices, string[] values, ChoiceCallback okcb) {
		displayChoices(choices.Length);
		for (int i = 0; i < choices.Length; i++) {
			mcbc[i].setData(i,choices[i],values[i]);
		}
		basicShow(headline,message,okcb);
	}
	
	void internalHide() {
		//Hide me
        hideWindow();
	}



    /// <summary>
    /// A close from the window manager counts as a cancel and not a back, so cancelCb gets false.
    /// </summary>
    public override void closeWindow() {
            onCloseClick();
    }
	
	public void OnTooltip(int id, bool isIn) {
		if (isIn) {
			if (ttCb != null) {
				string tt = ttCb(id);
				// The tooltip appears only when the callback returns non-empty text; id indexes
				// the row list.
				if (!string.IsNullOrEmpty(tt)) {
					UICraftyTooltip.ShowText ( mcbc[id].lblCaption.text, tt );
				}
			}
		} else {
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}
	
	public void OnClick(int id) {
		// The box hides before the callback runs, so the callback can open another box.
		internalHide();
		choiceCb(id);
	}
	

	
	
	public void onCloseClick() {
		internalHide();
		if (cancelCb != null) {
			cancelCb(false);
		}
	}
	
	/// <summary>
	/// Back reports true to the cancel callback, which separates it from a close.
	/// </summary>
	public void onBackClick() {
		internalHide();
		if (cancelCb != null) {
			cancelCb(true);
		}
	}
	
	//global accessors
	public static void show(string headline, string message, string[] choices, ChoiceCallback cb ) {
		mInst.internalShow(headline, message, choices, cb);
		mInst.setHeight();
	}
	public static void show(string headline, string message, string[] choices, string[] values, ChoiceCallback cb ) {
		mInst.internalShow(headline, message, choices, values, cb);
		mInst.setHeight();
	}



	public static void displayBackButton(CancelCallback cb) {		
		NGUITools.SetActive( mInst.btBack, true );
		mInst.btBack.GetComponentInChildren<UISprite>().CreatePanel();		
		mInst.cancelCb = cb;
		
		// The height is recomputed because the now active back button adds 52.
		mInst.setHeight();
	}
	
	public static void setTooltipCallback(TooltipCallback cb) {
		mInst.ttCb = cb;
	}
	
}
