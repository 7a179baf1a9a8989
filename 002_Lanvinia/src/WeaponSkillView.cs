/*
 * Displays one weapon skill's attack value and, unless showParry is off, its parry value, each as
 * base, total, bonus and a coloured bar, together with levelup buttons. SetBaseValue stores the
 * base values it draws. Assigning skill reruns the button logic and redraws from those stored
 * bases. Button clicks are forwarded to CharScreenLevelup.enhance with true for attack, and the
 * tooltip shows values derived by GetWS.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class WeaponSkillView : MonoBehaviour {

    public UILabel atbase; // base
    public UILabel atcval; // current value
    public UILabel atdelta; // difference
    public UISlider atperc; // percentage bar
    public GameObject atLevelup; // levelup indicator

    public UILabel pabase;
    public UILabel pacval;
    public UILabel padelta;
    public UISlider paperc;
    public GameObject paLevelup;

    public UILabel caption;

    public string dataID;
    public string locaID;

    private UISprite barSpriteAT;
    private UISprite barSpritePA;

	// input data
    WeaponSkill _skill;
    /// <summary>
    /// The setter redraws at once; before the first SetBaseValue call the stored bases are still 0.
    /// </summary>
    public WeaponSkill skill { get { return _skill; } set { _skill = value; UpdateSkill(); } }

    int lastATbase = 0;
    int lastPAbase = 0;

    bool lumode;

    public bool showParry = true;

   public Color defaultCaption = new Color(206f / 255f, 190f / 255f, 174f / 255f);
    public Color highlightCaption = Color.white;

    public Color deltaHigher = new Color(53f / 255f, 118f / 255f, 33f / 255f);
    public Color deltaLower = new Color(197f / 255f, 55f / 255f, 55f / 255f);

    public Color defaultProgress = new Color(206f / 255f, 190f / 255f, 174f / 255f);
    public Color goodProgress = new Color(53f / 255f, 118f / 255f, 33f / 255f);
    public Color badProgress = new Color(197f / 255f, 55f / 255f, 55f / 255f);

    /// <summary>
    /// The bar maps totals from 1 (empty) to 19 (full).
    /// </summary>
    int lowerLimit = 1;
    int upperLimit = 19;

    /// <summary>
    /// Awake runs this once to set the caption from locaID.
    /// </summary>
    void OnLocalize(LanveLio loc)
    {
        caption.text = loc.Get(locaID);
    }

    private void Awake()
    {
        OnLocalize(LanveLio.instance);
    }

    private void SetBar(int cval, UISlider progressBar, ref UISprite barSprite)
    {
        // Example: a total of 10 gives (10 - 1) / 18 = 0.5.
        float nx = (cval - lowerLimit * 1f) / (upperLimit - lowerLimit * 1f);
        if (barSprite == null)
        {
            barSprite = progressBar.foreground.GetComponent<UISprite>();
        }
        // Totals above the range and totals below it both show a full bar, told apart only by the
        // good or bad colour.
        if (nx > 1f)
        {
            progressBar.sliderValue = 1f;
            barSprite.color = goodProgress;
        }
        else if (nx < 0f)
        {
            progressBar.sliderValue = 1f;
            barSprite.color = badProgress;
        }
        else
        {
            progressBar.sliderValue = nx;
            barSprite.color = defaultProgress;
        }
    }

    public void SetBaseValue(int abase, int pbase = 0)
    {
        // With parry shown, the totals add the attack and parry bonuses; without it, attack adds
        // skill.val and pa stays 0.
        int at, pa = 0;
        if (showParry)
        {
            at = abase + skill.atbonus;
            pa = pbase + skill.pabonus;
        }
        else
        {
            at = abase + skill.val;
        }

        lastATbase = abase;
        lastPAbase = pbase;

        atbase.text = abase.ToString();
        atcval.text = at.ToString();

        int atd = showParry ? skill.atbonus : skill.val;
        // The format prints +3, -2 or 0.
        atdelta.text = atd.ToString("+#;-#;0"); // deltaAT
        // A bonus of zero uses the lower colour.
        atdelta.color = atd > 0 ? deltaHigher : deltaLower;

        SetBar(at, atperc, ref barSpriteAT);

        // The parry widgets are hidden entirely when parry is not shown.
        pabase.gameObject.SetActive(showParry);
        pacval.gameObject.SetActive(showParry);
        padelta.gameObject.SetActive(showParry);
        paperc.gameObject.SetActive(showParry);
        if (showParry)
        {
            pabase.text = pbase.ToString();
            pacval.text = pa.ToString();
            
            int pad = skill.pabonus;
            padelta.text = pad.ToString("+#;-#;0"); // deltaPA
            padelta.color = pad > 0 ? deltaHigher : deltaLower;
			
            SetBar(pa, paperc, ref barSpritePA);
        }
    }

    public void SetHighlight(bool doit)
    {
        if (doit)
        {
            caption.color = highlightCaption;
        }
        else
        {
            caption.color = defaultCaption;
        }
    }

	public void SetLevelupmode(bool doit)
	{
		lumode = doit;

		PlayerCharacter.LUInfo lui = CharScreenLevelup.mInst.levelupinfo;
		// Buttons are offered only in levelup mode, and only when no levelup info exists or the
		// character can enhance this skill.
		bool doit2 = doit && (lui == null || CharacterScreen.mInst.playerChar.canEnhanceSkill(skill.skillname, true));

		// Example: atbonus 7 and pabonus 2 fail 7 < 2 + 5, so the attack button is hidden unless
		// the value is negative or parry is off.
		const int atkIsGreater = 5;

		if (doit2)
		{ // levelupmodus und skillraise

			// Wenn:
			// - Skillval < 0
			// - oder AT-Bonus < PA-Bonus + Konstante
			// - oder keine Parade angezeigt

			if (skill.val < 0
				|| skill.atbonus < skill.pabonus + atkIsGreater
				|| !showParry
			)
			{
				// Buttons are switched on when offered and switched off when no longer offered.
				atLevelup.SetActive(true);
			}
			else
			{
				atLevelup.SetActive(false);
			}

			// Für: kein Fernkampf
			// - Skillval >= 0 (Eines von beiden machbar für PA; wenn -, dann nur AT)
			// - PA-Bonus < AT-Bonus + Konstante

			if (skill.type.sktype != BaseType.fernwaffe
				&& skill.val >= 0
				&& skill.pabonus < skill.atbonus + atkIsGreater
			)
			{
				paLevelup.SetActive(true);
			}
			else
			{
				paLevelup.SetActive(false);
			}
		}
		else
		{
			atLevelup.SetActive(false);
			paLevelup.SetActive(false);
		}
	}

    public void UpdateSkill()
    {
        // The button state is set first, then the values are redrawn with the last stored bases.
        SetLevelupmode(lumode);
        SetBaseValue(lastATbase, lastPAbase);
    }

    public void OnATLevelup()
    {
        // The second argument is true for attack and false for parry.
        CharScreenLevelup.mInst.enhance(this, true);
    }

    public void OnPALevelup()
    {
        CharScreenLevelup.mInst.enhance(this, false);
    }

    int GetWS(bool getat)
    {
        if (showParry)
        {
            // The total times 5, clamped to 5..95; a total of 12 gives 60, and 25 gives 95.
            return  Mathf.Min( Mathf.Max(5, (getat ? lastATbase + skill.atbonus : lastPAbase + skill.pabonus) * 5), 95);
        }
        else
        {
            return Mathf.Min(Mathf.Max(5, (lastATbase + skill.val) * 5), 95);
        }
    }

    public void OnTooltip(bool isin)
    {
		if (isin)
		{
			LanveLio loc = LanveLio.instance;

			string txt = string.Empty;

			if (showParry)
			{
				// The melee text takes the skill value, both GetWS results and the description;
				// the ranged text takes only the attack result.
				txt = loc.Get("chartext_meleeskill_gen", skill.val, GetWS(true), GetWS(false), loc.Get(locaID + "_desc"));
			}
			else
			{
				txt = loc.Get("chartext_rangedskill_gen", skill.val, GetWS(true), loc.Get(locaID + "_desc"));
			}

			UICraftyTooltip.ShowText(loc.Get(locaID), txt);
		}
		else
		{
			// Leaving the control clears the tooltip with empty strings.
			UICraftyTooltip.ShowText(string.Empty, string.Empty);
		}
    }
}
