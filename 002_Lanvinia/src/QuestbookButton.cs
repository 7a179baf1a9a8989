/*
 * Localized quest book tab: clicking a tab that is not current selects its area, and SetCurrent
 * fades the sel highlight in or out over 0.2 seconds.
 */
using UnityEngine;

public class QuestbookButton : MonoBehaviour {
	public UILabel				caption;
	
	public GameObject			sel;
	
	public string				locaID;
	
	private bool				iscurrent = false;
	
	private void OnLocalize(LanveLio loc)
	{
		caption.text = loc.Get(locaID);
	}
	
	private void Awake()
	{
		OnLocalize(LanveLio.instance);
	}
	
	private void OnClick()
	{
		if (!iscurrent) QuestbookControl.mInst.selectArea(this);
	}
	
	public void SetCurrent(bool doit)
	{
		if (doit)
		{
			iscurrent = true;
			TweenColor.Begin(sel, 0.2f, Color.white);
		}
		else
		{
			iscurrent = false;
			TweenColor.Begin(sel, 0.2f, new Color(1f, 1f, 1f, 0f));
		}
	}
}
