using UnityEngine;
using DSA.Table;
using System.Linq;
using DSA.Config;
using PRIVIVAN.Model;

/*
DERPDOC SKILL/SPELL LINE

This class defines behaviours of skill / spell lines in the Skill & Spell categories on the right hand
side of the Character Screen's status panel. It can handle display of skili in level up mode as well.

Each line is a UIButton with an OnClick() (to answer clicks on title, to draw detailed information on
the left hand side) and an OnTooltip() (to display information on mouseovers and hovers). Derived from
Unity3d's MonoBehaviour class

Procedures : setLevelupMode
           : skill
           : updateSkill
           : OnScroll
           : OnTooltip
           : OnClick
           : doLevelup
           : Highlight
*/

//A single skill or spell line in the charscreen
public class OneListingLine : MonoBehaviour {
    public UILabel caption;
    public UILabel val;
    public UIImageButton btLevelup;
    public CraftyScroll slc;
    public UILabel atpa;

    public bool isschool;
    
    public Color LUsuccess = new Color(0f,1f,0f); //Color used for successful ups in combat/magic skills    
    public Color LUtried = new Color(0.8f,0.8f,0f); //Color used for failed ups 
    
    /// <summary>
    /// Also the target colour when Highlight(false) fades the caption back.
    /// </summary>
    public Color standard = new Color(0.73333334f, 0.654902f, 0.5529412f); // other color for "normal" status
    public Color highlightCol = Color.white; //Color used when the user hovers/clicks on line 
    
    PRIVIVAN.Model.Skill _skill;
    
    PRIVIVAN.Model.PlayerCharacter.LUInfo nfo; // Information about skill/spell up tries and successes
    PRIVIVAN.Model.GlobalSettings.CharacterSettings.LevelupRuleset rules;
    
    bool lumode;
    /// <summary>
    /// Unlike setLevelupMode, this setter does not pick rules; turning level-up mode on through it
    /// leaves rules from an earlier call.
    /// </summary>
    public bool levelupMode {
        set {
            lumode = value;
            if (lumode) {
				nfo = CharScreenLevelup.mInst.levelupinfo;
            }
            updateSkill();
        }
    }
    
    /// <summary>
    /// charscreenM 
    /// Switch level-up mode on or off
    /// </summary>
    public void setLevelupMode(bool _lumode)
    {
        lumode = _lumode;
        if(lumode && _skill != null){
            nfo = CharScreenLevelup.mInst.levelupinfo;
            // Rules precedence: spells (school or single), then the harder skill groups, then the
            // easier groups, then the default skill rules.
            if(_skill.type.sktype == BaseType.magie){
		        rules = isschool?(PRIVIVAN.Model.GlobalSettings.charset.levelup.spellschool):(PRIVIVAN.Model.GlobalSettings.charset.levelup.spell); 
		    }else if(PRIVIVAN.Model.GlobalSettings.charset.levelup.skillharder.group.Contains(_skill.type.groupid)){
		        rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.skillharder;
		    }else if(PRIVIVAN.Model.GlobalSettings.charset.levelup.skilleasier.group.Contains(_skill.type.groupid)){
		        rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.skilleasier;
		    }else{
		        rules = PRIVIVAN.Model.GlobalSettings.charset.levelup.skill;
		    }
        }
        updateSkill();
    }
    
    /// <summary>
    /// charscreenM 
    /// Set line to one skill or spell
    /// </summary>
    public PRIVIVAN.Model.Skill skill {
        get {
            return _skill;
        }
        set {
            _skill = value;
            updateSkill();
        }
    }

    public void updateSkill() {
        // An empty line keeps its previous texts.
        if(_skill == null ){return;}
        caption.text = _skill.type.getLoca();
        int value = _skill.val;       
        
        val.text = value.ToString();
        // Only combat skills above 0 are read as WeaponSkill to show attack/parry bonuses.
        if (_skill.type.sktype == BaseType.waffe && _skill.val > 0) {
            PRIVIVAN.Model.WeaponSkill ws = _skill as PRIVIVAN.Model.WeaponSkill;
            atpa.text = string.Format("{0}/{1}",ws.atbonus,ws.pabonus);
        } else {
            atpa.text = string.Empty;
        }
        
        Color c = standard;

        
        if (lumode) {
            // In level-up mode the value moves left from 230 to 204 to make room for the level-up
            // button.
            val.transform.localPosition = new Vector3(204,0,0);
            
            int maxups = 0;
            if(nfo != null){
                maxups = nfo.skillUps;
                // Spells draw on the spell-up allowance, all else on skill-ups.
                if( _skill.type.sktype == BaseType.magie) { maxups = nfo.spellUps; }
            }
            
            if(nfo != null && nfo.tries.ContainsKey(_skill.skillname)){
                int tries = nfo.tries[_skill.skillname];
                int incs = nfo.incs.ContainsKey(_skill.skillname)?nfo.incs[_skill.skillname]:0;
                
                // The button shows while tries and increases stay below the ruleset limits and ups
                // remain; e.g. 2 tries with a limit of 3, no increase, 1 up left: shown.
                btLevelup.gameObject.SetActive( (tries < rules.tries) && (incs < rules.incs) && (maxups > 0) );
                
                // Green once any increase succeeded, yellow for tried but never raised.
                c = incs > 0?LUsuccess:LUtried;
            }else{
                // A skill not yet tried needs only remaining ups.
                btLevelup.gameObject.SetActive((maxups > 0));
            }
        } else {
            val.transform.localPosition = new Vector3(230,0,0);
            btLevelup.gameObject.SetActive(false);
        }
        atpa.color = c;
        caption.color = c;
        val.color = c;
    }
    
    public void OnScroll(float delta) {
        slc.OnScroll(delta);
    }
    
    
    public void OnTooltip(bool isIn) {
        if (isIn) {
            // Hovering shows the details like a click; leaving clears the header highlight.
            if (_skill.type.sktype == BaseType.magie) {
                CharacterScreen.mInst.spells.setCurrentSpell(_skill as MagicSkill);
            } else {
                CharacterScreen.mInst.skills.setCurrentSkill(_skill);
            }
        } else {
            CharacterScreen.mInst.header.Highlight(false,null);
        }
    }

    public void OnClick() {
        if (_skill.type.sktype == BaseType.magie) {
            CharacterScreen.mInst.spells.setCurrentSpell(_skill as MagicSkill);
        } else {
            CharacterScreen.mInst.skills.setCurrentSkill(_skill);
        }
    }
    
    public void doLevelup() {
        CharScreenLevelup.mInst.enhance(this);
    }    
    
    public void Highlight( bool doit ) {
        Color c = (doit)?highlightCol:standard;
        // Skips a new tween when the caption already has the target colour.
        if (caption.color != c) {
            TweenColor.Begin(caption.gameObject,0.2f,c);
        }
    }
}
