/*
 * Draws one slot of the initiative row: name, portrait and, for player characters, health and
 * magic fill bars. setPosition turns a place in the queue into alpha, y rotation and x offset,
 * either snapped or tweened. Before either, running tweens on the slot are stopped. Hovering
 * highlights the character's 3D figure and, for player characters, the party entry. Clicking opens
 * a player character's screen.
 */
using System;
using UnityEngine;
using PRIVIVAN.Model;

public class IniBattleCharView : MonoBehaviour {

	public BattleCharacter basechar;
	public BattleCharBehaviour visual;
	public int bcid;

	public UILabel cname;
	public UITexture charimg;
	public UIFilledSprite health, magic;
	public UIPanel charfg;
	public UIPanel charbg;

    Logger log = new Logger(typeof(IniBattleCharView));

	void Awake() {
	}

	private void setPosVal(float _alpha, float _rot, float _x, float dur) {
		// A duration of exactly 0 snaps the values; any other duration tweens them.
		if(dur == 0) {
			fixPos(_alpha, _rot, _x);
		} else {
			animatePos(_alpha, _rot, _x, dur);
		}
	}

	private void StopAllTweens() {
		// Disabling every child tweener keeps an older tween from overwriting the values set next.
		UITweener[] ts = GetComponentsInChildren<UITweener>();
		foreach(UITweener t in ts) {
			t.enabled = false;
		}
	}

	private void animatePos(float _alpha, float _rot, float _x, float dur) {
		StopAllTweens();
		// charfg is optional, so slots without a foreground panel still work.
		if(charfg!=null) {
			TweenAlpha.Begin(charfg.gameObject, dur, _alpha);
		}
		TweenAlpha.Begin(charbg.gameObject, dur, _alpha);
		TweenAlpha.Begin(charimg.gameObject, dur, _alpha);
		
		Vector3 pos = this.transform.localPosition;
		pos.x = _x;
		TweenPosition.Begin(this.gameObject, dur, pos );
		
		Quaternion rot = this.transform.localRotation;
		var euler  = rot.eulerAngles;
		// Only the y angle is replaced; x and z rotation are kept.
		euler.y = _rot;
		rot.eulerAngles = euler;
		TweenRotation.Begin(this.gameObject, dur, rot);

		// Deactivation happens at once, not after the fade; setPosition passes no zero alpha, so a
		// slot it places always stays active.
		NGUITools.SetActive(this.gameObject, _alpha > 0f);
	}

	private void fixPos(float _alpha, float _rot, float _x) {
        StopAllTweens();
		if(charfg!=null) {
			charfg.alpha = _alpha;
		}
		charbg.alpha = _alpha;
		charimg.alpha = _alpha;
		
		Quaternion rot = this.transform.localRotation;
		var euler  = rot.eulerAngles;
		euler.y = _rot;
		rot.eulerAngles = euler;
		this.transform.localRotation = rot;
		
		var pos = this.transform.localPosition;
		pos.x = _x;
		this.transform.localPosition = pos;

		NGUITools.SetActive(this.gameObject, _alpha > 0f);
	}
	
	/// <summary>
	/// Place 1 is the front (alpha 1, no turn, x 0); 2 gives 0.67, -25° and x 75; 3 gives 0.33,
	/// -50° and x 135; 4 or more gives 0.1, -75° and x 170. Place 0 or below, or an empty slot,
	/// changes nothing.
	/// </summary>
	public void setPosition(int pos, float dur) {
		if(basechar!=null) {
			if(pos>=4){
				setPosVal(0.1f, -75.0f, 170f, dur);
			} else if(pos==3){
				setPosVal(0.33f, -50.0f, 135f, dur);			
			} else if(pos==2){
				setPosVal(0.67f, -25.0f, 75f, dur);
			} else if(pos==1){
				setPosVal(1f, 0f, 0f, dur);
			}
		}
	}

	public void OnHover(bool isIn) {
		if(basechar!=null && visual!=null){
			visual.highlight = isIn;
			visual.ui.setFixeddataVisible(isIn);
			// Only player characters have a party entry to highlight; null clears the highlight.
			if(!basechar.isnpc) {
				if(isIn) {
					MCP.HighlightCharacter(basechar.pc);
				} else {
					MCP.HighlightCharacter(null);
				}
			}

		}
	}

	public void OnClick() {
		// NPCs have no character screen, so only player characters react to a click.
		if(!basechar.isnpc) {
			MCP.ShowCharacter(basechar.pc);
		}
	}
	
	public void setBaseChar(BattleCharacter c, int id, BattleCharBehaviour bcb) {
		basechar = c;
		visual = bcb;
		bcid = id;
		// Refreshing straight away means a null character hides the slot.
		UpdateDisplay();
	}

	public void UpdateDisplay() {
		if(basechar!=null) {
            if (charfg != null)
            {
                // The foreground, which holds the bars, is shown only for player characters.
                NGUITools.SetActive(charfg.gameObject, !basechar.isnpc);
            }
			NGUITools.SetActive(charbg.gameObject, true);
			
			cname.text = basechar.cname.ToUpper();
	        Texture tex = null;

	        // An NPC portrait is tried from the uncompressed bundle first and then from
	        // GlobalImgRepo; a player character supplies its own texture.
	        if(basechar.isnpc) {
	            log.DebugJG("Loading image for npc from '"+ basechar.imageCharResource +"'.");
	            if(ContentInfoLoader.Instance.IsAssetInAssetBundle(basechar.imageCharResource, AssetType.Other))
	            {
	                log.DebugJG("Loading asset '"+ basechar.imageCharResource +"' from assetbundle started.");
	                tex = MCP.mInst.LoadAssetFromUncompressed(basechar.imageCharResource,AssetType.Other) as Texture;
	                log.DebugJG("Loading asset from assetbundle finished.");
	                if(tex == null) {
	                    log.DebugJG("Failed to load texture from asset bundle. Make sure the textures is placed in an uncompressed asset bundle.");
	                }
	                MCP.mInst.UnloadTempAssetBundle();
	            }
	            if(tex == null) {
	                tex = GlobalImgRepo.Get(basechar.imageCharResource, false);
	            }
	        } else {
	            tex = basechar.pc.charpicTex;
	        }
			charimg.mainTexture = tex;
			if(charfg!=null && !basechar.isnpc){
				int basege = basechar.pc.attr("LE",false);
				int baseae = basechar.pc.attr("AE",false);
				if(basege>0) {
					// Example: cLE 15 of LE 30 fills half the bar; a base of 0 or less gives an
					// empty bar instead of a division by zero.
					health.fillAmount = basechar.pc.attr("cLE",false) * 1.0f / basege;
				} else {
					health.fillAmount = 0;
				}
				if(baseae>0){
					magic.fillAmount = basechar.pc.attr("cAE",false) * 1.0f / baseae;
				} else {
					magic.fillAmount = 0;
				}
			}
		} else {
			// A slot without a character is deactivated.
			NGUITools.SetActive(this.gameObject, false);
		}
	}
}
