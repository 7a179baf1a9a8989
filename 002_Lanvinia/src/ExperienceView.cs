/*
 * Shows XP progress inside the current level span: the start and end thresholds, the bar fill, and
 * the current XP label placed over the end of the fill.
 */
using PRIVIVAN.Model;
using UnityEngine;

public class ExperienceView : MonoBehaviour
{
	public UILabel xpFrom;
	public UILabel xpTo;
	public UILabel xpNow;
	public UISlider xpBar;

	private UISprite xpBarSprite;

	public void SetXP(int xp)
	{
		if (xpBar == null)
			return;

		if (xpBarSprite == null)
		{
			xpBarSprite = xpBar.foreground.GetComponent<UISprite>();
		}

		int lvl = BaseSettings.getLevel(xp);
		int nextxp = BaseSettings.getNextLevelXP(lvl);
		// Level 1 starts at 0; higher levels start at the threshold of the previous level.
		int lastxp = 0;
		if (lvl > 1)
			lastxp = BaseSettings.getNextLevelXP(lvl - 1);

		xpFrom.text = lastxp.ToString();
		xpTo.text = nextxp.ToString();
		// Example: lastxp 100, nextxp 300 and xp 150 give a fill of 0.25.
		xpBar.sliderValue = (xp * 1f - lastxp) / (nextxp * 1f - lastxp);
		xpNow.text = xp.ToString();

		Vector2 size = MeasureTools.LabelPixelSize(xpNow);

		// The bar's full width is read from the sprite's x scale.
		int fullw = Mathf.RoundToInt(xpBarSprite.cachedTransform.localScale.x);

		int localx = Mathf.RoundToInt(xpBar.sliderValue * fullw);
		// The label centre is clamped so the label stays over the bar; with width 200 and a label
		// 40 wide, x stays between 20 and 180.
		if (localx <= size.x / 2f)
			localx = Mathf.CeilToInt(size.x / 2f);
		else if (localx >= fullw - size.x / 2f)
			localx = Mathf.FloorToInt(fullw - size.x / 2f);

		xpNow.cachedTransform.localPosition = new Vector3(localx * 1f, -4f, 0f);
	}
}
