using UnityEngine;

public class QuestbookEntry : MonoBehaviour
{
	// the definitions
	#region Internals

	public UILabel lbl;
	public UISprite selBg;
	public Color def;
	public Color selected;
	public Color done;
	public GameObject checkmark;

	private bool isSelected = false;
	public string id;

	#endregion

	#region initialisation and basic functions

	/// <summary>
	/// Awake this instance and sets the selBg to non-visible or it will get it kaputt
	/// </summary>
	void Awake()
	{
		// Only the alpha is zeroed, keeping the sprite's tint for the selection fade.
		selBg.color = new Color (selBg.color.r, selBg.color.g, selBg.color.b, 0.0f);
		isSelected = false;
	}

	/// <summary>
	/// Sets the text of the label and automatically calculates how much pixels are used up - for the selBg
	/// </summary>
	/// <param name="val">Text to store in the label</param>
	public void setEntry(string val, bool checkmarkSet = false)
	{
		lbl.text = val;

		NGUITools.SetActive (checkmark, checkmarkSet);

		// set to done color - will override def as it is declared after !!!
		if (checkmarkSet)
		{
			// The done color replaces def for good, so deselecting a completed entry returns to
			// the done color.
			def = done;
			lbl.color = def;
		}

		Vector2 tsize = MeasureTools.LabelPixelSize (lbl);

		// The background is 15 pixels wider and 10 pixels taller than the text, so a 100x20 label
		// gets a 115x30 background.
		selBg.transform.localScale = new Vector3 (tsize.x + 15f, tsize.y + 10f, 1);
	}

	/// <summary>
	/// Manages the current select state of this single entry
	/// Executes a fade on the background sprite and handles select-colors
	/// </summary>
	public void selectEntry (bool doit)
	{
		// Nothing runs when the state is unchanged, so repeated calls do not restart the fades.
		if (isSelected != doit)
		{
			isSelected = doit;

			NGUITools.SetActive (selBg.gameObject, true);
			// Alpha and color are set to the opposite end first, so each tween always runs its
			// full range.
			selBg.alpha = doit ? 0f : 1f;

			lbl.color = doit ? def : selected;

			TweenAlpha.Begin (selBg.gameObject, 0.2f, doit ? 1f : 0f);
			TweenColor.Begin (lbl.gameObject, 0.2f, doit ? selected : def);
		}
	}

	#endregion

	#region Interaction with the user

	/// <summary>
	/// Hotspot-trigger for reacting on a mouse hover/click
	/// Callback for the QuestbookControl singleton
	/// </summary>
	public void OnClick()
	{
		// Relies on the static instance set in QuestbookControl.Start.
		QuestbookControl.mInst.OnClick (id);
	}

	/// <summary>
	/// Hotspot-trigger for handling scroll from the mouse callback for the QuestbookControl singleton
	/// for this item in a list based questbook category
	/// </summary>
	/// <param name="delta">amount of scrolled value</param>
	public void OnScroll (float delta)
	{
		QuestbookControl.mInst.csList.OnScroll (delta);
	}

	#endregion
}
