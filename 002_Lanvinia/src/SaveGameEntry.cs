using UnityEngine;

public class SaveGameEntry : MonoBehaviour
{
	public UILabel entryname;
	public UILabel entrytime;
	public UISprite selBg;
	public Color selected;
	public SaveLoadControl slc;
	public int id;

	// Use this for initialization
	void Start ()
	{
		NGUITools.SetActive (selBg.gameObject, false);
	}

	/// <summary>
	/// Set the displayed values of this widget
	/// </summary>
	/// <param name="nameval">Nameval.</param>
	/// <param name="timeval">Timeval.</param>
	public void setEntry (string nameval, string timeval, int idval)
	{
		entryname.text = nameval;
		entrytime.text = timeval;
		id = idval;
	}

	/// <summary>
	/// Manages the current select state of this single entry
	/// Executes a fade on the background sprite and handles select-colors
	/// </summary>
	public void selectEntry (bool doit)
	{
		// selBg being active stands for the selected state, so the same state is never faded
		// twice.
		if (selBg.gameObject.activeSelf != doit)
		{ 
			NGUITools.SetActive (selBg.gameObject, true); // the entry will be inactive by default

			selBg.alpha = doit ? 0f : 1f;
			TweenAlpha ta = TweenAlpha.Begin(selBg.gameObject,0.2f, doit ? 1f : 0f);
			ta.onFinished = delegate(UITweener tween)
			{
				// On deselect the sprite is deactivated only after the fade-out, which keeps
				// activeSelf in step with the selection.
				if (!doit)
					NGUITools.SetActive (selBg.gameObject, false); // the entry will be inactive by default;
			};
		}
	}



	#region Interaction with the user
	
	/// <summary>
	/// Hotspot-trigger for reacting on a mouse hover/click
	/// Callback for the Save/Load-Singleton
	/// </summary>
	public void OnClick()
	{
		slc.OnClick (id);
	}
	
	/// <summary>
	/// Hotspot-trigger for handling scroll from the mouse, forwarded to the Save/Load-Singleton
	/// for this item in the save game list
	/// </summary>
	/// <param name="delta">amount of scrolled value</param>
	public void OnScroll (float delta)
	{
		slc.OnScroll (delta);
	}
	
	#endregion
}
