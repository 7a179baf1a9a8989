/*
 * Shows one party slot in the portrait bar for the PlayerCharacter in basechar: name, picture,
 * life and astral bars, battle stance and a row of status icons. Members of cp.ap can also be
 * dragged to reorder the party. Assigning basechar marks the view dirty, and updateView then
 * either fills every element from the character or, once per assignment to null, hides them.
 * Status icons are rebuilt on each updateView, and statTooltip keeps the text that OnStatTooltip
 * shows for each icon slot. A drag runs through OnDrag, and on release OnPress calls Drop, which
 * hands the final x position to DDCharacters.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;	// because I don't want to call every class with DSA.Model.

public class CharacterView : CSDragDropItem
{
	public UILabel					cname;
	public UITexture				charimg;
	public UIFilledSprite			health;
	public UIFilledSprite			magic;
	public UIPanel					charfg;
	public UIPanel					charhl;
	public GameObject				peMode;
	public GameObject				charbgover;
	public UISprite					stance;				// Front/Back/Pari
	public UISprite					statDead;			// Dead state
	public UISprite[]				statDisplay;		// Display bedingungen in 6 variante
	/// <summary>
	/// Tooltip text for each icon slot, parallel to statDisplay and sized to it in Awake;
	/// updateView fills it and OnStatTooltip reads it.
	/// </summary>
	private string[]				statTooltip;
	
	
	/// <summary>
	/// Key of the picture now on charimg, so updateView reassigns the texture only when charpic
	/// changes or a reload is forced.
	/// </summary>
	private string					curpic = string.Empty;
	public bool			dirty = true;	// If character is somehow changed (forced picture-reload).
	
	private PlayerCharacter			_bc;
	public PlayerCharacter basechar 
	{
		get { return _bc; }
		set 
		{
			_bc = value;
			// Every assignment, even of the same character, marks the view dirty, so the next
			// updateView on a null character hides the slot.
			dirty = true;
		}
	}

	private UICraftyColorTint	tint;
	
	private void Awake()
	{
		tint = GetComponent<UICraftyColorTint>();
		mTrans = transform;
		statTooltip = new string[statDisplay.Length];
	}
	
	public bool highlight 
	{
		get { return charhl.gameObject.activeSelf; }
		set { NGUITools.SetActive(charhl.gameObject, value); }
	}
	
	public bool namehighlight
	{
		get { return tint.tint; }
		set { tint.tint = value; }
	}
	
	public float dragdropZ = -100f;
	
	public void moveTo(Vector3 pos)
	{
		TweenPosition.Begin(this.gameObject, 0.5f, pos);
	}
	
	public void OnTooltip(bool isIn)
	{
		if (basechar != null)
		{
			if (isIn)
			{
				// Empty means the choice box gave no text, so the life/astral fallback below is
				// used; e.g. cLE 15 and LE 30 give "LE: 15 / 30".
				string fo = string.Empty;
				
				if (CharChoiceBox.isActive)
				{
					fo = CharChoiceBox.getFoData(basechar);
				}
				
				// display lp/ae - stats
				if (fo == string.Empty)
				{
					fo += "LE: " + basechar.attr("cLE") + " / " + basechar.attr("LE") + "\n";
					fo += "AE: " + basechar.attr("cAE") + " / " + basechar.attr("AE") + "\n";
				}

				Vector3 top = gameObject.transform.position;
				top.y += 0.03f;

				UICraftyTooltip.ShowText(basechar.longname.ToUpper(), fo, top);
			}
			else
			{
				UICraftyTooltip.ShowText(null, string.Empty);
			}
		}
	}
	
	protected override void OnDrag (Vector2 delta)
	{
		// Touch ID -1 is the left mouse button in NGUI; other buttons, touches, or a drag lock set
		// through DDCharacters do nothing.
		if (UICamera.currentTouchID == -1 && !DDCharacters.lockDrag)
		{
			if (!mIsDragging)
			{
				// if character not in party, DnD is disabled.
				if (basechar != null && MCP.cp.ap.character.Contains(basechar))
				{
					// start dnd	
					mIsDragging = true;
					// The first drag event records the parent and moves the view to depth
					// dragdropZ; later events add the pointer delta, scaled from screen pixels to
					// UI units.
					mParent = mTrans.parent;
					
					Vector3 cp = mTrans.localPosition;
					cp.z = dragdropZ;
					mTrans.localPosition = cp;

					mTrans.BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				mTrans.localPosition += (Vector3)delta * UIRoot.GetPixelSizeAdjustment(gameObject);
			}
		}
	}
	
	
	protected override void Drop()
	{
		// sortToX turns the dropped local x into a new index in the party list, then repositions
		// every slot, which also snaps this one back into the row.
		DDCharacters.sortToX(basechar.id, mTrans.localPosition.x);
	}
	
	public void OnClick()
	{
		// Order matters: an open choice box takes the click for selection, a click on the
		// character already shown closes its screen, and only otherwise is the character opened.
		if (CharChoiceBox.isActive)
		{
			CharChoiceBox.toggleSelection(basechar);
		}	
		else if (CharacterScreen.mInst.playerChar == basechar && CharacterScreen.mInst.isVisible)
		{
			CharacterScreen.mInst.closeCharScreen();
		}	
		else if (basechar != null)
		{
			MCP.ShowCharacter(basechar);
		}		
	}
	
	public void updateView(bool forcepic = false)
	{


		if (basechar != null)
		{
			NGUITools.SetActive(charfg.gameObject, true);
			NGUITools.SetActive(charimg.gameObject, true);
			NGUITools.SetActive(charbgover, true);
			
			// Characters not in cp.ap are drawn at quarter opacity.
			if (MCP.cp.ap.character.IndexOf(basechar) == -1)
			{
				charfg.alpha = 0.25f;
				charimg.alpha = 0.25f;
				cname.alpha = 0.25f;
			}
			else
			{
				charfg.alpha = 1.0f;
				charimg.alpha = 1.0f;
				cname.alpha = 1.0f;
			}

			try
			{
				cname.text = basechar.shortname.ToUpper();
				
				if (curpic != basechar.charpic || forcepic)
				{			
					charimg.mainTexture = basechar.charpicTex;
					curpic = basechar.charpic;
				}
				
				int maxLE = basechar.attr("LE");
				int maxAE = basechar.attr("AE");
				
				// A maximum of zero or less gives an empty bar instead of dividing by zero;
				// otherwise e.g. cLE 15 of LE 30 gives a fill of 0.5.
				if (maxLE > 0)
				{
					health.fillAmount = basechar.attr("cLE") * 1.0f/maxLE;
				}
				else
				{
					health.fillAmount = 0f;
				}
				
				if (maxAE > 0)
				{
					magic.fillAmount = basechar.attr("cAE") * 1.0f/maxAE;
				}
				else
				{
					magic.fillAmount = 0f;
				}
				
				UpdateBattleStance();
	
				// START ZUSTANDSICONS MACHEN
				
				Dictionary<string, bool> toShow = new Dictionary<string, bool>(6);
				// toShow holds the wanted active state of the dead icon and of each slot
				// "statdis0" to "statdis" + (statDisplay.Length - 1); all start hidden.
				toShow.Add("dead", false);
				
				for(int i = 0; i < statDisplay.Length; i++)
				{
					toShow.Add("statdis" + i, false);
				}
				
				// Keyed and sorted by display type, so each visible type gets one icon in enum
				// order and all effects of that type share its tooltip.
				var effectTracker = new SortedDictionary<DurableEffectBase.DisplayType, List<string>>();
				List<DurableEffect> effectList = basechar.durableEffect;
				
				foreach(var i in effectList)
				{
					if (!i.hidden)
					{
						// 0 = none, so not displayed
						if (i.disptype == DurableEffectBase.DisplayType.none)
						{
							UnityEngine.Debug.LogWarning("CharacterView: NOT Displaying " + i.intname + ", Displaytype none");
							continue;
						}
	
						// Dead icon is special, because its centered.
						if (i.intname == "dead")
						{
							// A "dead" effect turns on the centred dead marker and still gets a
							// regular icon for its display type below.
							toShow["dead"] = true;
						}
						
						if(!effectTracker.ContainsKey(i.disptype))
						{
							effectTracker.Add(i.disptype, new List<string>());
						}
						
						if (i.intname == "attributo")
						{
							// Replace dictionary by info on which attribute was changed.
							foreach(string attr in ((Dictionary<string,int>)i.effects).Keys)
							{
								// alle attribut haben zwei zeichen, alles andere sind müll-werte.
								if (attr.Length == 2)
								{
									// Two-character keys are localized as attributes into the
									// effect's text; any other key puts "??" in their place.
									effectTracker[i.disptype].Add(LanveLio.Loca(i.langid, LanveLio.LocaAttrib(attr)));
								}
								else
								{
									effectTracker[i.disptype].Add(LanveLio.Loca(i.langid, "??"));
								}
							}
						}
						else
						{
							effectTracker[i.disptype].Add(i.langid);
						}
					}
				}
	
				// j counts filled icon slots; level-up, overload and weapon icons follow the
				// effect icons, and icons beyond statDisplay.Length are not shown.
				int j = 0;
				foreach(var i in effectTracker.Keys)
				{
					if (j >= statDisplay.Length)
						break;

					toShow["statdis" + j] = true;
					statDisplay[j].spriteName = string.Format("state_{0}", i.ToString());
					
					// Texts are localized and joined with ", ", then the trailing separator is
					// cut, so "a" and "b" become "a, b".
					string hltext = string.Empty;
					foreach(string hl in effectTracker[i])
					{
						hltext = hltext + LanveLio.Loca(hl) + ", ";
					}
					
					if (!string.IsNullOrEmpty(hltext))
					{
						statTooltip[j] = hltext.Substring(0, hltext.Length - 2);
					}
					else
					{
						statTooltip[j] = string.Empty;
						UnityEngine.Debug.LogWarning("had no help for states[" + i.ToString() + "] (" + effectTracker[i].JoinToString(", ") + ")");
					}
					j++;
				}
				
				// man kann noch stufen aufsteigen. dies job am ende.
				if (basechar.levelupAvailable && j < statDisplay.Length)
				{
					// Level-up, overload and weapon icons each take the next free slot only while
					// one remains, so effect icons keep priority.
					statTooltip[j] = LanveLio.Loca("chartext_levelup", basechar.shortname);
					statDisplay[j].spriteName = "state_levelup";
					toShow["statdis" + j] = true;
					j++;
				}
				
				// Es sind mehr als 5 Behinderungen z.B. durch Überladung aktiv.
				if (basechar.attr("BP") < 5)
				{
					// BP below 5 shows the overload icon; below 3 it also unlocks the overload
					// achievement, on every updateView that sees it.
					if (basechar.attr("BP") < 3)
						MCP.mInst.StatsController.SetAchievementUnlocked("ACH_OVERLOAD");

					if (j < statDisplay.Length)
					{
						statTooltip[j] = LanveLio.Loca("chartext_overload", basechar.shortname);
						statDisplay[j].spriteName = "state_overload";
						toShow["statdis" + j] = true;
						j++;
					}
				}
							
				// Waffenloser Zustand... nur für waffenbasierte kämpfe.
				Item wpnItem = basechar.inventory["weapon"];

				// A missing weapon and a broken weapon are exclusive cases; an intact weapon adds
				// no icon.
				if (wpnItem == null && j < statDisplay.Length)
				{
					statTooltip[j] = LanveLio.Loca("chartext_noweapon", basechar.shortname);
					statDisplay[j].spriteName = "state_noweapon";
					toShow["statdis" + j] = true;
					j++;
				}
				else if (wpnItem != null)
				{
					if (wpnItem.isBroken && j < statDisplay.Length)
					{
						statTooltip[j] = LanveLio.Loca("chartext_weaponbroken", basechar.shortname);
						statDisplay[j].spriteName = "state_weaponbroken";
						toShow["statdis" + j] = true;
						j++;
					}
				}
				
				
				// NOT muss man machen.
				if (statDead.gameObject.activeSelf != toShow["dead"])
				{
					// Active state changes only when it differs from toShow.
					NGUITools.SetActive(statDead.gameObject, toShow["dead"]);
				}
				
				
				for(int i = 0; i < statDisplay.Length; i++)
				{
	
					if (statDisplay[i].gameObject.activeSelf != toShow["statdis" + i])
					{
						NGUITools.SetActive(statDisplay[i].gameObject, toShow["statdis" + i]);
					}
				}
	
				// END ZUSTANDSICONS MACHEN
						
				// update dungeon-light for anything dead.
				if (basechar.isDead && MCP.mInst.currentLocation is DungeonView)
				{
					DungeonLightControl.updateDungeonLight();
				}
			}
			catch (System.Exception e)
			{
				// Any failure while reading the character drops it from the view: basechar becomes
				// null and dirty is set, so the recursive call runs the null branch once and hides
				// the slot.
				UnityEngine.Debug.LogWarning("had exception on basechar access, reevaluating: " + e.ToString());
				
				basechar = null;
				this.dirty = true;
				
				updateView();
				
				return;
			}
		}
		else
		{
			if (this.dirty)
			{
				// DEACTIVATE All visual content if character is null, only once!
				Debug.Log("character " + this.name + " is unset, deactivating");
				// Runs only while dirty; the reset below makes repeated updateView calls on an
				// empty slot do nothing.
				cname.text = string.Empty;
				NGUITools.SetActive(charfg.gameObject, false);
				NGUITools.SetActive(charimg.gameObject, false);
				NGUITools.SetActive(charbgover, false);
				NGUITools.SetActive(peMode, false);
			}
		}
		
		this.dirty = false;
	}

	private void UpdateBattleStance()
	{
		if (MCP.cp.inBattle)
		{
			// The stance icon shows only in battle, for a character that can act and has no ranged
			// weapon.
			stance.gameObject.SetActive(!basechar.isRangedWeapon && basechar.canAct);
			stance.spriteName = string.Format("stance_{0}", basechar.battleStance);
		}
		else
		{
			stance.gameObject.SetActive(false);
		}
	}

	
	protected override void OnPress(bool isPressed)
	{
		// The flag is read before it is cleared, so a release calls Drop only when OnDrag had
		// started a drag; a plain click never reorders.
		bool wasDragging = mIsDragging;
		mIsDragging = false;
		
		Collider col = collider;
		if (col != null) col.enabled = !isPressed;
		
		if (!isPressed && wasDragging)
			Drop();
	}
	
	public void setPEMode(bool activate)
	{
		// Party-edit buttons appear only for characters in cp.ap; other and empty slots always
		// hide them.
		if (basechar != null && MCP.cp.ap.character.IndexOf(basechar) != -1)
		{
			NGUITools.SetActive(peMode, activate);
		}
		else
		{
			NGUITools.SetActive(peMode, false);
		}
	}
	
	
	// Methoden fuer Buttons im peMode:
	
	public void PartyRemove()
	{
		// For regular members, confirming saves first and removes only if the save worked, with
		// file true; declining removes without saving, with file false. For companions, confirming
		// removes the current companion and its slot; declining does nothing.
		if (basechar != null)
		{
			if (!basechar.isCompanion)
			{
				Confirmbox.askWarning(LanveLio.Loca("chartext_remove", basechar.shortname), delegate(bool ok) 
				{
					if (ok)
					{
						if (PartySave())
						{
							executeRemove(true);
						}
					}
					else
					{
						executeRemove(false);

					}
				});
			}
			else
			{
				Confirmbox.askWarning(LanveLio.Loca("chartext_removecompanion", basechar.shortname), delegate(bool ok) {
					if(ok)
					{
						MCP.cp.removeCompanion(MCP.cp.cCompanion);
						
						DDCharacters.RemoveCharacter(basechar);
						DDCharacters.reorganizeDDChars();
					}
				});			
			}
		}
	}
	
	private void executeRemove(bool file = false)
	{
		MCP.cp.ap.removeCharacter(basechar);

		// Clearing basechar after the party removal marks dirty, so updateView hides the slot.
		basechar = null;
		updateView();
		
		if (CharLoadScreen.mInst != null && CharLoadScreen.mInst.isVisible)
		{
			CharLoadScreen.mInst.refreshCharacterContent(file);
		}
	}	
	
	public bool PartySave()
	{
		try
		{
			// Only RPGException is caught; any other exception from saving reaches the caller.
			basechar.saveCharacter();
			
			Messagebox.show(LanveLio.Loca("chartext_saved", basechar.shortname));
			CharLoadScreen.refresh();

			return true;
		}
		catch(RPGException e)
		{
			Messagebox.showWarn(e.Message);
		}		
		
		return false;
	}
	
	public void OnStanceTooltip(ForwardEvent.Container cnt)
	{
		// cnt.bvalue is true when the pointer enters and false when it leaves.
		if (stance.gameObject.activeSelf && cnt.bvalue)
		{
			UICraftyTooltip.ShowText(LanveLio.Loca("battletext_stance_flyover", LanveLio.Loca("battletext_stance_" + basechar.battleStance)), string.Empty);
		}
		else
		{
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}
	
	public void OnStanceClick(GameObject sender)
	{
		if (MCP.cp.inBattle)
		{
			MCP.mInst.battle.OnCharacterStanceClick(basechar);
		}
	}
	
	public void OnStatTooltip(ForwardEvent.Container cnt)
	{
		if (cnt.bvalue)
		{
			int sind = -1;
			
			// The sixth character of the sender's name is read as a 1-based slot digit: "3"
			// selects statDisplay[2]; a non-digit or out-of-range slot shows nothing.
			if (int.TryParse(cnt.sender.name.Substring(5, 1), out sind))
			{
				sind--;
				
				if (sind < 0 || sind >= statDisplay.Length)
				{
					return;
				}	
			}
			else
			{
				return;
			}		
			
			// The title key is built from the icon's sprite name, e.g. "chartext_state_levelup";
			// the body is the text stored by updateView.
			UICraftyTooltip.ShowText(LanveLio.Loca("chartext_" + statDisplay[sind].spriteName), statTooltip[sind]);	
		}
		else
		{
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}
}
