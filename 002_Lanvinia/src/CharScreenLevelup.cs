/*
 * Runs a character's level-up on the character screen as a chain of dialog callbacks rather than
 * one call stack. Execute starts it and asks whether to level up automatically; after life points,
 * CheckStep1Done acts as a dispatcher that each attribute, grand meditation and point-move step
 * calls back into until none applies. Skill points are then spent on the skills tab and, for
 * casters, spell points on the spells tab, either by the player through the public enhance methods
 * or by AutoLevelUp from the class priority lists. Shared state is pc, levelupinfo, cs and
 * AutoLevelUpEnabled; EndLevelup finalizes the character and restores the screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;

public class CharScreenLevelup : MonoBehaviour
{
	// == Editor settings
	public UITexture levelupBG;
	/// <summary>
	/// Marker shown only while the character has a level-up waiting and none is running.
	/// </summary>
	public GameObject levelupAvailable;
	public UILabel levelupText;
	public UILabel levelupHL;
	/// <summary>
	/// Collider switched on only while a level-up runs, lying over the inventory.
	/// </summary>
	public BoxCollider levelupInvCover;
	public GameObject levelupTextObject;
	/// <summary>
	/// The success and failure sounds play only in manual mode; automatic runs stay silent.
	/// </summary>
	public AudioClip successSound;
	public AudioClip failedSound;

	// == Program variables
	private CharacterScreen cs;

	private PlayerCharacter pc;
	/// <summary>
	/// Counters and flags of the running level-up, created by pc.startLevelup; the steps read and
	/// spend it, and CharScreenSkills reads skillUps from it through mInst.
	/// </summary>
	public PlayerCharacter.LUInfo levelupinfo;
	/// <summary>
	/// True from Execute until EndLevelup or forceEndLevelup; it blocks a second Execute and hides
	/// the level-up marker.
	/// </summary>
	public bool executing = false;
	/// <summary>
	/// Set in Start, so the last instance to start is the one the pages reach.
	/// </summary>
	public static CharScreenLevelup mInst;

	/// <summary>
	/// Chosen once per level-up in CheckAutoLevelup; when true, each step picks for itself, skips
	/// sounds and most dialogs, and writes to AutoLevelUpLog.
	/// </summary>
	private bool AutoLevelUpEnabled { get; set; }

	/// <summary>
	/// Recreated at each CheckAutoLevelup and written to MCP.Log in EndLevelup only when automatic
	/// mode was on.
	/// </summary>
	private StringBuilder AutoLevelUpLog { get; set; }

	void Start ()
	{
		mInst = this;
	}

	// == Program functions

	public void setChara (PlayerCharacter newchar)
	{
		pc = newchar;
		// The marker needs an available level-up, a living character and no level-up already
		// running.
		NGUITools.SetActive (levelupAvailable, pc.levelupAvailable && !pc.isDead && !executing);
		NGUITools.SetActive (levelupBG.gameObject, executing);
		NGUITools.SetActive (levelupTextObject, executing);

	}

	/// <summary>
	/// Returns the class school of the shown character, or -1 when no character has been set.
	/// </summary>
	public int getSchoolId ()
	{
		if (pc != null) {
			return pc.klasse.school;
		}
		return -1;
	}

	public void Execute ()
	{
		// The guard makes repeat clicks harmless; executing is set before SetupCS because SetupCS
		// lays out the whole screen from it.
		if (!executing && pc.levelupAvailable) {
			cs = CharacterScreen.mInst;
			executing = true;
			SetupCS ();
			// levelupinfo must exist before CheckAutoLevelup, since every later step reads its
			// counters.
			levelupinfo = pc.startLevelup ();
			MusicControl.PlayAmbient ("levelup", false);
			CheckAutoLevelup ();
		}
	}

	/// <summary>
	/// Shows a choice dialog; cb receives the index of the picked entry in choices, so 0 means the
	/// first entry.
	/// </summary>
	private void Ask (string text, string[] choices, Dialog.dlgResult cb)
	{
		Dialog.show (text, string.Empty, "chartext_levelup_headline", choices, cb, false);
	}

	private void Inform (string text, Dialog.dlgResult cb)
	{
		Dialog.show (text, string.Empty, "chartext_levelup_headline", cb, false);
	}

	private void CheckAutoLevelup ()
	{
		AutoLevelUpLog = new StringBuilder ();
		// Answer 0 is text_yes; either answer goes on to the life increase, so the choice only
		// sets the mode.
		Ask (LanveLio.Loca ("chartext_levelup_auto", new object[] { pc.shortname }), new string[] { "text_yes", "text_no" }, delegate(int resid) {
			if (resid == 0) {
				AutoLevelUpEnabled = true;
				AutoLevelUpLog.AppendLine ("(AutoLevelUpLog) LevelUp for " + pc.shortname);
			} else {
				AutoLevelUpEnabled = false;
			}

			ExecuteLifeIncrease ();
		});
	}

	private void ExecuteLifeIncrease ()
	{
		// Characters without magic get ledelta reported as life points; casters split ledelta
		// between LE and AE.
		if (!pc.canDoMagic) {
			Inform (LanveLio.Loca ("chartext_levelup_le", new object[] { levelupinfo.ledelta, pc.attribs ["LE"].val }), delegate(int resid) {
				CheckStep1Done();
			});
		} else {
			bool leaeInteractionNeeded = true;
			if (AutoLevelUpEnabled) {
				// increase ae by two-thirds of le gain
				var aedelta = Mathf.CeilToInt (2f * levelupinfo.ledelta / 3f);
				// Example: ledelta 7 gives CeilToInt(14 / 3 = 4.67) = 5, passed to setAEDelta just
				// as the manual split's value would be.
				pc.setAEDelta (aedelta);
				AutoLevelUpLog.AppendLine ("(AutoLevelUpLog) LE Increase: " + levelupinfo.ledelta + ", AE Increase: " + levelupinfo.aedelta);
				leaeInteractionNeeded = false;
				CheckStep1Done ();
			}

			if (leaeInteractionNeeded) {
				// Lets the player split ledelta between the LE and AE boxes; the callback's val
				// goes to setAEDelta like the automatic share.
				CraftyDistributeBox.ShowDistribute (LanveLio.Loca ("chartext_levelup_distribute_leae", new object[] { levelupinfo.ledelta }),
					new CraftyDistributeBox.Info ("chartext_le", pc.attribs ["LE"].val),
					new CraftyDistributeBox.Info ("chartext_ae", pc.attribs ["AE"].val),
					levelupinfo.ledelta, delegate(int val) {
						pc.setAEDelta (val);
						CheckStep1Done ();
					});
			}
		}
	}

	/// <summary>
	/// Reached from CheckStep1Done only for casters whose class has a grand meditation and while
	/// grandMediDone is false.
	/// </summary>
	private void CheckGrandMeditation ()
	{
		if (pc.klasse.grandmedi == null) {
			CheckStep1Done ();
			return;
		}
		CharacterClass.GrandMeditation gm = pc.klasse.grandmedi;
		if (AutoLevelUpEnabled) {
			var ae = pc.applyGrandMeditation ();
			AutoLevelUpLog.AppendLine ("(AutoLevelUpLog) GrandMeditation Gain: " + ae);
			CheckStep1Done ();
		} else {
			// The text shows the cost, the spell-ups left after paying it, the current spell-ups
			// and the AE gain range as low-high; for example cost 2 and 5 spell-ups shows 3 left.
			Ask (LanveLio.Loca ("chartext_levelup_grandmeditation", new object[] { gm.cost, (levelupinfo.spellUps - gm.cost), levelupinfo.spellUps, string.Format ("{0}-{1}", gm.gain.rangeL, gm.gain.rangeU) }), new string[] { "text_yes", "text_no" }, delegate(int resid) {
				if (resid == 0) {
					int ae = pc.applyGrandMeditation ();
					Inform (LanveLio.Loca ("chartext_levelup_ae", new object[] { ae, pc.attribs ["AE"].val }), delegate(int resid2) {
						CheckStep1Done ();
					});
				} else {
					// Declining marks the step done so CheckStep1Done does not offer it again.
					levelupinfo.grandMediDone = true;
					CheckStep1Done ();
				}
			});
		}
	}

	private void CheckTriesDistribution ()
	{
		// Only casters whose class allows moving points between skill-ups and spell-ups get this
		// step; others return to the dispatcher at once.
		if (pc.canDoMagic && pc.klasse.magicMaxMove > 0) {
			if (AutoLevelUpEnabled) {
				// distribute levelup points on skillups
				pc.moveSkillupsSpellups (0);
				// Automatic mode moves nothing (value 0), keeping the current split, and only logs
				// the counts.
				AutoLevelUpLog.AppendLine ("(AutoLevelUpLog) SkillUps Count: " + levelupinfo.skillUps + ", SpellUps Count: " + levelupinfo.spellUps);
				CheckStep1Done ();
			} else {
				// magicMaxMove caps how many points the box lets the player shift; the result goes
				// to moveSkillupsSpellups.
				CraftyDistributeBox.ShowMove (LanveLio.Loca ("chartext_levelup_distribute_tries", new object[] { pc.klasse.magicMaxMove }), new CraftyDistributeBox.Info ("chartext_levelup_skillup", levelupinfo.skillUps),
					new CraftyDistributeBox.Info ("chartext_levelup_spellup", levelupinfo.spellUps),
					pc.klasse.magicMaxMove, delegate(int val) {
						pc.moveSkillupsSpellups (val);
						CheckStep1Done ();
				});
			}
		} else {
			CheckStep1Done ();
		}
	}

	/// <summary>
	/// Keeps the background anchor on for two frames so it can place the background, then switches
	/// it off so the background stays where it was placed.
	/// </summary>
	private IEnumerator DeactAnchor ()
	{
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		levelupBG.GetComponent<UIAnchor> ().enabled = false;
	}

	private void SetupCS ()
	{	
		// Used both at start and at end; every toggle follows executing, so executing must be set
		// before the call.
		NGUITools.SetActive (levelupBG.gameObject, executing);
		if (executing) {
			levelupBG.GetComponent<UIAnchor> ().enabled = true;
			StartCoroutine (DeactAnchor ());
		}

		NGUITools.SetActive (levelupAvailable, !executing && pc.levelupAvailable);

		foreach (CharScreenPage page in cs.pubTabpage) {
			page.setLevelupMode (executing);
		}

		NGUITools.SetActive (levelupTextObject, executing);
		// Closing the screen is not offered while a level-up runs.
		NGUITools.SetActive (cs.closeButton, !executing);

		cs.header.setLevelupMode (executing);

		if (executing) {
			// During a level-up only tab 1 is open; afterwards tabs 2 to 4 reopen and the spells
			// tab 5 only for casters.
			cs.activateTab (1, null);
			cs.enableTab ("chartab_2", false);
			cs.enableTab ("chartab_3", false);
			cs.enableTab ("chartab_4", false);
			cs.enableTab ("chartab_5", false);
		} else {
			cs.enableTab ("chartab_2", true);
			cs.enableTab ("chartab_3", true);
			cs.enableTab ("chartab_4", true);
			cs.enableTab ("chartab_5", pc.canDoMagic);
		}

		levelupInvCover.gameObject.SetActive (executing);
	}

	/// <summary>
	/// Dispatcher of the first stage, re-entered after every sub-step; checks run in fixed order:
	/// positive attributes, negative attributes, grand meditation, point move. Each sub-step must
	/// change its counter or flag, or the same step is offered again.
	/// </summary>
	private void CheckStep1Done ()
	{
		// Refreshes base values and header first, so each step's result shows before the next step
		// starts.
		cs.basevals.updatePC ();
		cs.header.updateChara ();
		if (levelupinfo.posUps > 0 && pc.canIncrease (true)) {
			ExecutePositiveImprove ();
		} else if (levelupinfo.negUps > 0 && pc.canIncrease (false)) {
			ExecuteNegativeImprove ();
		} else if (pc.canDoMagic && !levelupinfo.grandMediDone && pc.klasse.grandmedi != null) {
			CheckGrandMeditation ();
		} else if (pc.canDoMagic && pc.klasse.magicMaxMove > 0 && !levelupinfo.upsMoveDone) {
			CheckTriesDistribution ();
		} else {
			// No delay here, unlike the 2 second pauses between the later steps.
			StartCoroutine (SwitchToSkills (0));
		}
	}
    
	/// <summary>
	/// Called after each skill enhance; once skillUps reaches 0 it moves on after 2 seconds, to
	/// spells for casters, otherwise to the end. In automatic mode this call, not AutoLevelUp,
	/// advances the flow.
	/// </summary>
	private void CheckStep2Done ()
	{
		if (levelupinfo.skillUps <= 0) {
			cs.skills.deactLevelupButtons ();
			if (pc.canDoMagic) {
				StartCoroutine (SwitchToSpells (2));
			} else {
				StartCoroutine (EndLevelup (2));
			}
		}
	}

	/// <summary>
	/// Spell counterpart of CheckStep2Done; also called directly by SwitchToSpells when there is
	/// nothing to spend.
	/// </summary>
	private void checkStep3Done ()
	{
		cs.basevals.updatePC ();
		if (levelupinfo.spellUps <= 0) {
			cs.spells.deactLevelupButtons ();
			StartCoroutine (EndLevelup (2));
		}
	}

	private IEnumerator SwitchToSkills (float delay)
	{
		if (delay > 0) {
			yield return new WaitForSeconds (delay);
		}
		// Tab 4 holds skills; tab 2 is reopened too, and opening it is watched by OnTabChanged for
		// the first-weapon hint.
		cs.enableTab ("chartab_2", true);
		cs.enableTab ("chartab_4", true);
		cs.activateTab (4, null);
		cs.skills.setTriesLeft (levelupinfo.skillUps);

		if (!AutoLevelUpEnabled) {
			// The longer first-time text shows until the firstlevelupdone state exists; after the
			// dialog the player spends points through the enhance buttons.
			if (MCP.cp.hasGeneralState ("firstlevelupdone")) {
				Inform ("chartext_levelup_step2", null);
			} else {
				Inform ("chartext_levelup_step2_first", null);
			}
		} else {
			AutoLevelUpSkills ();
		}
	}

	private void AutoLevelUpSkills ()
	{
		// Puts standard and weapon skills into one id-keyed map so AutoLevelUp can look up any
		// entry of the class list, which alone decides the order.
		SerializableStringDictionary<Skill> serializedSkills = new SerializableStringDictionary<Skill>();
        
		foreach (KeyValuePair<string, StandardSkill> pair in pc.skills) {
			serializedSkills.Add (pair.Key, pair.Value);
		}
        
		foreach (KeyValuePair<string, WeaponSkill> pair in pc.weaponskills) {
			serializedSkills.Add (pair.Key, pair.Value);
		}
	
		AutoLevelUp (serializedSkills, pc.klasse.AutoLevelUpSkills, BaseType.standard, 4);
		cs.skills.deactLevelupButtons ();
	}

	private void AutoLevelUpSpells ()
	{
		// Spells
		SerializableStringDictionary<Skill> serializedSkills = new SerializableStringDictionary<Skill>();
		foreach (KeyValuePair<string, MagicSkill> pair in pc.magicskills) {
			serializedSkills.Add (pair.Key, pair.Value);
		}

		// order magic skills by character school first
		List<string> orderedList = new List<string> ();
		// FindAll keeps list order, so school spells come first and each half keeps the class
		// order. Example: [a, b, c] with only c of the school becomes [c, a, b].
		orderedList.AddRange (pc.klasse.AutoLevelUpMagic.FindAll (item => IsCharacterSchoolSpell (serializedSkills, item) == true));
		orderedList.AddRange (pc.klasse.AutoLevelUpMagic.FindAll (item => !IsCharacterSchoolSpell (serializedSkills, item)));
		// levelup
		AutoLevelUp (serializedSkills, orderedList, BaseType.magie, 5);

		cs.spells.deactLevelupButtons ();
	}

	/// <summary>
	/// True only when the id is in the map, its type is a MagicSkillType, and the class school is
	/// non-zero and among the type's schools; a class school of 0 never matches.
	/// </summary>
	private bool IsCharacterSchoolSpell (SerializableStringDictionary<Skill> serializedSkills, string magicSkillId)
	{
		bool isCharacterSchoolSpell = false;
		if (serializedSkills.ContainsKey (magicSkillId)) {
			MagicSkillType type = serializedSkills [magicSkillId].type as MagicSkillType;
			if (type != null) {
				List<int> schoolList = new List<int>(type.schools);
				if (pc.klasse.school != 0 && schoolList.Contains (pc.klasse.school)) {
					isCharacterSchoolSpell = true;
				}
			}
		}
		return isCharacterSchoolSpell;
	}

	/// <summary>
	/// Spends the remaining skill-ups or spell-ups by walking priorityList: an entry is raised
	/// again and again until an enhance returns false, then the next entry is used. It stops when
	/// the points run out, the list is exhausted or 200 rounds pass.
	/// </summary>
	private void AutoLevelUp (SerializableStringDictionary<Skill> serializedSkills, List<string> priorityList, BaseType skillType, int tabId)
	{
		cs.activateTab (tabId, null);

		// Outer loop protected to prevent endless loops
		int outerLoopIterations = 200;
		bool levelUpSuccessful = false;
		int priorityListIndex = 0;

		// Each round counts once, successful or not, so 200 bounds the total enhance attempts.
		for(int i = 0; i < outerLoopIterations; i++) {
			// Read fresh each round, since the enhance calls change it.
			int tries = levelupinfo.skillUps;
			if(skillType == BaseType.magie) {
				tries= levelupinfo.spellUps;
			}
			if(tries <= 0) {
				levelUpSuccessful = true;
				break;
			}

			// An exhausted list with points still left leaves levelUpSuccessful false.
			if(priorityListIndex >= priorityList.Count) {
				Debug.LogWarning("Failed to automatically spend all skill or spellups.");
				AutoLevelUpLog.AppendLine("(AutoLevelUpLog) WARN: Failed to automatically spend all skill or spellups.");
				break;
			}
		
			bool enhanceSuccess = false;

			// enhance is chosen
			string selectedAutoSkillId = priorityList[priorityListIndex];
			Skill selectedAutoSkill = null;
		
			if (serializedSkills.ContainsKey (selectedAutoSkillId)) {
				selectedAutoSkill = serializedSkills[selectedAutoSkillId];

				WeaponSkill weaponSkill = selectedAutoSkill as WeaponSkill;
				if(weaponSkill != null) {
					// Attack is chosen while atbonus is below pabonus + 2. Example: pabonus 2
					// picks AT while atbonus is 0 to 3, and PA once it reaches 4.
					bool prefereAT = weaponSkill.atbonus < weaponSkill.pabonus + 2;
					enhanceSuccess = enhanceWeapon (selectedAutoSkillId, prefereAT);
				} else {
					enhanceSuccess = enhance (selectedAutoSkillId, skillType);
				}
			
			} else {
				// An id the character lacks counts as a failed enhance, so the index moves on.
				Debug.LogError("serializedSkills.ContainsKey(selectedAutoSkillId) == false");
			}
			
			if(!enhanceSuccess) {
				// try the next available skill in priorityList, because the current is not available any more
				priorityListIndex++;
			} else {
				Debug.Log("Successfully enhanced: selectedAutoAttrib(" + skillType + ") = " + selectedAutoSkillId);
				if(selectedAutoSkill != null)	
					AutoLevelUpLog.AppendLine("(AutoLevelUpLog) Enhanced " + selectedAutoSkill.ToString().Replace("DSA.Model.", string.Empty) + ": " + selectedAutoSkill.skillname + " to " + selectedAutoSkill.val); 
			}

			if(i == outerLoopIterations - 1) {
				Debug.LogWarning("Failed to automatically spend all skill or spellups.");
				AutoLevelUpLog.AppendLine("(AutoLevelUpLog) WARN: Failed to automatically spend all skill or spellups.");
			}
		}

		// Leftover points are only reported, and the level-up goes on once the report is closed. They
		// stay in levelupinfo until finalizeLevelup.
		if(!levelUpSuccessful) {
			if(skillType == BaseType.magie) {
				Inform("chartext_levelup_auto_spellup_error", delegate(int resid) {
					StartCoroutine (EndLevelup (0));
				});
			} else {
				Inform("chartext_levelup_auto_skillup_error", delegate(int resid) {
					// After a skill error casters still go on to the spell step.
					StartCoroutine (pc.canDoMagic ? SwitchToSpells (0) : EndLevelup (0));
				});
			}
		}
	}

	private IEnumerator SwitchToSpells (float delay)
	{
		// Even a delay of 0 waits at least a frame, so the tab switch never runs inside the
		// caller.
		yield return new WaitForSeconds (delay);
		// A step with nothing left to spend, such as after grand meditation took every spell-up,
		// ends at once, as no enhance will call checkStep3Done.
		if (levelupinfo.spellUps <= 0) {
			checkStep3Done ();
			yield break;
		}
		cs.enableTab ("chartab_5", true);
		cs.activateTab (5, null);
		cs.spells.setTriesLeft (levelupinfo.spellUps);

		if (!AutoLevelUpEnabled) {
			if (MCP.cp.hasGeneralState ("firstlevelupdone")) {
				Inform ("chartext_levelup_step3", null);
			} else {
				Inform ("chartext_levelup_step3_first", null);
			}
		} else {
			AutoLevelUpSpells ();
		}
	}
	
	/// <summary>
	/// Only the delay runs later; the rest resets executing, finalizes the character, writes the
	/// automatic log and restores the screen, in that order since SetupCS reads executing.
	/// </summary>
	private IEnumerator EndLevelup (float delay)
	{
		yield return new WaitForSeconds (delay);
		executing = false;
		pc.finalizeLevelup ();

		if (AutoLevelUpEnabled) {
			MCP.Log (AutoLevelUpLog.ToString ());
		}

		SetupCS ();
		DDCharacters.updateCharacterView (false);
	}

	/// <summary>
	/// StartCoroutine runs EndLevelup only up to its wait, so finalizeLevelup and SetupCS come at
	/// least a frame later; the lines below take the pages out of level-up mode at once.
	/// </summary>
	public void forceEndLevelup ()
	{
		StartCoroutine (EndLevelup (0));
		executing = false;
		cs.basevals.setLevelupMode (false);
		cs.skills.setLevelupMode (false);
		cs.spells.setLevelupMode (false);
		cs.basevals.updatePC ();
		cs.skills.deactLevelupButtons ();
		cs.spells.deactLevelupButtons ();
	}

	/// <summary>
	/// An RPGException shows a warning, and CheckStep1Done goes on once it is closed.
	/// </summary>
	private void ExecuteAttributeImprove (string attr, bool pos)
	{
		bool success = false;
		try {
			if (pos) {
				success = pc.tryIncreaseAttribute (attr);
			} else {
				success = pc.tryDecreaseAttribute (attr);
			}
		} catch (RPGException e) {
			Messagebox.showWarn (e.Message, CheckStep1Done, false);
			return;
		}
		// Manual mode reports the outcome with the attribute's new value; automatic mode logs it
		// and continues at once.
		string msgid = "chartext_levelup_attrsuccess";
		if (!success) {
			msgid = "chartext_levelup_attrfailed";
			if (!AutoLevelUpEnabled) {
				NGUITools.PlaySound (failedSound);
			}
		} else {
			if (!AutoLevelUpEnabled) {
				NGUITools.PlaySound (successSound);
			} else {
				UnityEngine.Debug.Log ("Successfully enhanced attribute '" + attr + "' (pos: " + pos + ")");
			}
		}

		// Positive gains show in the header and negative changes in the base values;
		// CheckStep1Done refreshes both anyway.
		if (pos) {
			cs.header.updateChara ();
		} else {
			cs.basevals.updatePC ();
		}
			
		if(AutoLevelUpEnabled) {
			AutoLevelUpLog.AppendLine("(AutoLevelUpLog) " + (pos ? "Positive" : "Negative") + " Attribute Improvement: " + attr + ", Sucess: " + success);
			CheckStep1Done ();
		} else {
			Inform (LanveLio.Loca (msgid, new object[] { LanveLio.LocaAttrib (attr, false), pc.attribs [attr].val }), delegate(int resid2) {
				CheckStep1Done ();
			});
		}
	}

	/// <summary>
	/// Offers the positive attributes still below maxAttr; choices is built in posAvail order, so
	/// the dialog index maps back to the same attribute.
	/// </summary>
	private void ExecutePositiveImprove ()
	{
		try {
			if (pc.canIncrease (true) && levelupinfo.posUps > 0) {
				List<string> posAvail = new List<string> ();
				foreach (string attr in GlobalSettings.charset.levelup.positiveAttributes) {
					if (pc.attribs [attr].val < GlobalSettings.charset.maxAttr) {
						posAvail.Add (attr);
					}
				}
				// With every positive attribute at maxAttr the step returns to the dispatcher
				// without spending.
				if (posAvail.Count > 0) {
					string[] choices = new string[posAvail.Count];
					for (int i = 0; i < posAvail.Count; i++) {
						string attr = posAvail [i];
						choices [i] = LanveLio.Loca ("chartext_levelup_attributechoice", new object[] { LanveLio.LocaAttrib (attr, false), pc.attribs [attr].val });
					}

					bool userInteractNeeded = true;
					if (AutoLevelUpEnabled) {
						Dictionary<string, int> attrDictionary = new Dictionary<string, int> ();
						// Only the attributes below maxAttr take part, so the pick can always be raised.
						foreach (string attrName in posAvail) {
							attrDictionary.Add (attrName, pc.attribs [attrName].val);
						}
						// improve positive attribs
						string attributeName = FindAttributeAutoImprove (attrDictionary, pc.klasse.AutoLevelUpPositive, true);
						// An empty result falls back to the manual dialog.
						if (!string.IsNullOrEmpty (attributeName)) {
							ExecuteAttributeImprove (attributeName, true);
							userInteractNeeded = false;
						}
					}

					if (userInteractNeeded) {
						Ask ("chartext_levelup_posattrup", choices, delegate(int resid) {
							ExecuteAttributeImprove (posAvail [resid], true);
						});
					}
				} else {
					CheckStep1Done ();
				}
			} else {
				CheckStep1Done ();
			}
		} catch (RPGException e) {
			Messagebox.showWarn (e.Message, false);
		}
	}

	/// <summary>
	/// Mirror of ExecutePositiveImprove for attributes that level-up lowers, limited to those above
	/// minAttr.
	/// </summary>
	private void ExecuteNegativeImprove ()
	{
		try {
			if (pc.canIncrease (false) && levelupinfo.negUps > 0) {
				List<string> negAvail = new List<string> ();
				foreach (string attr in GlobalSettings.charset.levelup.negativeAttributes) {
					if (pc.attribs [attr].val > GlobalSettings.charset.minAttr) {
						negAvail.Add (attr);
					}
				}
				
				if (negAvail.Count > 0) {
					string[] choices = new string[negAvail.Count];
					for (int i = 0; i < negAvail.Count; i++) {
						string attr = negAvail [i];
						choices [i] = LanveLio.Loca ("chartext_levelup_attributechoice", new object[] { LanveLio.LocaAttrib (attr, false), pc.attribs [attr].val });
					}
					
					bool userInteractNeeded = true;
					if (AutoLevelUpEnabled) {
						Dictionary<string, int> attrDictionary = new Dictionary<string, int> ();
						// Unlike the positive side, all negative attributes are scored here,
						// including those already at minAttr.
						foreach (string attrName in GlobalSettings.charset.levelup.negativeAttributes) {
							attrDictionary.Add (attrName, pc.attribs [attrName].val);
						}
			
						string attributeName = FindAttributeAutoImprove (attrDictionary, pc.klasse.AutoLevelUpNegative, false);
			
						// If the class choice cannot be lowered, scoring is redone with negAvail
						// as the priority list, so the available attributes take the index ranks
						// and all others the worst rank.
						if (!negAvail.Contains (attributeName)) {
							attributeName = FindAttributeAutoImprove (attrDictionary, negAvail, false);
						}
			
						if (!string.IsNullOrEmpty (attributeName)) {
							ExecuteAttributeImprove (attributeName, false);
							userInteractNeeded = false;
						}
					}

    				if (userInteractNeeded) {
						Ask ("chartext_levelup_negattrup", choices, delegate(int resid) {
							ExecuteAttributeImprove (negAvail [resid], false);
						});
					}
				} else {
					CheckStep1Done ();
				}
			} else {
				CheckStep1Done ();
			}
		} catch (RPGException e) {
			Messagebox.showWarn (e.Message, false);
		}
	}

	/// <summary>
	/// Scores each attribute as its value plus its index in priorityList (unlisted ones get
	/// priorityList.Count) and returns the lowest score; for negative steps the value is negated so
	/// high values win. Example: positive, list [A, B], values A 13, B 11, C 12 scores 13, 12, 14,
	/// so B.
	/// </summary>
	private string FindAttributeAutoImprove (Dictionary<string, int> attributeNamesAndValues, List<string> priorityList, bool isPositive, List<string> blackList = null)
	{
		if (blackList == null) {
			blackList = new List<string>();
		}
		List<KeyValuePair<string,int>> attributePrioritySortedList = new List<KeyValuePair<string, int>>();

		foreach (string attributeName in attributeNamesAndValues.Keys) {
			if(blackList.Contains(attributeName)) { continue; }

			int attributePriority = priorityList.IndexOf(attributeName);
			if(attributePriority < 0) {
				attributePriority = priorityList.Count;
			}
			
			// small numbers first
			int sortingfactor = 1;
			if(!isPositive) {
				// large numbers first
				sortingfactor = -1;
			}
			// Negative example: list [A], values A 5 and B 7 score -5 and -6, so B is picked.
			attributePrioritySortedList.Add(new KeyValuePair<string, int>(attributeName, sortingfactor * attributeNamesAndValues[attributeName] + attributePriority));
		}

		// Min throws on an empty list; both callers pass at least one attribute. Ties go to the
		// first such entry in dictionary order.
		int entryValue = attributePrioritySortedList.Min(item => item.Value);
		KeyValuePair<string,int> attributeEntry = attributePrioritySortedList.Find(item => item.Value == entryValue);

		string sortedAttributeName = attributeEntry.Key;
		return sortedAttributeName;
	}

	/// <summary>
	/// Entry point for a skill line's level-up button; the skill type picks the skill or spell
	/// path, then the line is redrawn.
	/// </summary>
	public void enhance (OneListingLine oll)
	{
		string skillname = oll.skill.skillname;
		enhance (skillname, oll.skill.type.sktype);
		oll.updateSkill ();
	}

	/// <summary>
	/// Entry point for a weapon line's AT or PA button.
	/// </summary>
	public void enhance (WeaponSkillView oll, bool isAT)
	{
		string skillname = oll.skill.skillname;
		enhanceWeapon (skillname, isAT);
		oll.UpdateSkill ();
	}

	/// <summary>
	/// Raises a weapon skill through enhanceSkill with the weapon flag; a successful AT choice also
	/// adds 1 to atbonus, the value AutoLevelUp compares with pabonus.
	/// </summary>
	public bool enhanceWeapon (string which, bool isAT)
	{
		bool success = false;

		if (!pc.weaponskills.ContainsKey (which)) {
			UnityEngine.Debug.LogError ("WeaponSkill '" + which + "' not found in player characters weapon skills.");
			return false;
		}
		WeaponSkill skill = pc.weaponskills [which];
		try {
			success = pc.enhanceSkill (which, true);
			cs.skills.setTriesLeft (levelupinfo.skillUps);
			if(success && isAT) {
				skill.atbonus += 1;
			}
			// Called after every try, successful or not.
			CheckStep2Done ();
			if (!AutoLevelUpEnabled) {
				if (success) {
					NGUITools.PlaySound (successSound);
				} else {
					NGUITools.PlaySound (failedSound);
				}
			}
		} catch (RPGException e) {
			// An RPGException leaves success false; the warning shows only in manual mode, so
			// automatic runs are not interrupted.
			if (!AutoLevelUpEnabled) {
				Messagebox.showWarn (e.Message, false);
			}
		}
		return success;
	}

	/// <summary>
	/// Shared by the manual buttons and AutoLevelUp; returns false on a failed try or an
	/// RPGException, which AutoLevelUp treats as the end of that entry.
	/// </summary>
	private bool enhance (string which, BaseType skillType)
	{
		bool success = false;
		try {
			// assume spellups, if the skill type is magic skill...
			if (skillType == BaseType.magie) {
				success = pc.enhanceSpell (which);
				cs.spells.setTriesLeft (levelupinfo.spellUps);
				checkStep3Done ();
			} else {
				success = pc.enhanceSkill (which, false);
				cs.skills.setTriesLeft (levelupinfo.skillUps);
				CheckStep2Done ();
			}
			if (!AutoLevelUpEnabled) {
				if (success) {
					NGUITools.PlaySound (successSound);
				} else {
					NGUITools.PlaySound (failedSound);
				}
			}
		} catch (RPGException e) {
			if (!AutoLevelUpEnabled) {
				Messagebox.showWarn (e.Message, false);
			}
		}

		return success;
	}

	/// <summary>
	/// Shows the first-weapon hint only when tab 2 is opened while the firstlevelupdone state is
	/// missing, and not in automatic mode.
	/// </summary>
	public void OnTabChanged (int newactive)
	{
		if (newactive == 2 && !MCP.cp.hasGeneralState ("firstlevelupdone")) {
			if (!AutoLevelUpEnabled) {
				Inform ("chartext_levelup_firstweapon", null);
			}
			MCP.cp.getGeneralState ("firstlevelupdone");
		}
	}
}
