/*
 * Base model for combatants: a dictionary of named attributes plus one effect list whose entries
 * add modifiers to them. Every read through attr adds the summed effect modifiers to the stored
 * value, so damage, healing and checks all see buffs and penalties. Durable effects are added,
 * expired and removed through methods that call the overridable sanitycheck afterwards. Damage is
 * reduced by armour, magic shield or fire protection, and the remaining life then drives death,
 * dying and unconscious effects. Only durable effects are serialised, copied out by doSave and
 * back in by doLoad.
 */
using UnityEngine;
using System.Collections.Generic;
using Jurassic;
using Jurassic.Library;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	public abstract class Character : ISaveLoad
	{
		/// <summary>
		/// These are keys into attribs. healDamage and applyItemEffect cap each c-prefixed current
		/// value at its unprefixed maximum.
		/// </summary>
		public const string LE = "LE", AE = "AE", AU = "AU", KO = "KO", cLE = "cLE", cAE = "cAE", cAU = "cAU";
		public SerializableStringDictionary<Attribute> attribs;
		[XmlIgnore]
		public List<PRIVIVAN.Model.Effect> effect;
		[XmlArray("durableEffect")]
		public List<DurableEffect> durableEffectStore;


		[XmlIgnore]
		public BattleCharacter bc;
		public abstract string shortname { get; set; }

		/// <summary>
		/// With skipinit true, attribs stays empty, so attr returns only effect sums until the
		/// attributes are filled.
		/// </summary>
		public Character(bool skipinit = false) {
			effect = new List<PRIVIVAN.Model.Effect>();
			attribs = new SerializableStringDictionary<Attribute> ();
			bc = null;
			battleStance = 2;
			if (!skipinit) {
				initbase ();
			}
		}

		public virtual void doSave() {
			// The store and the live effect list are otherwise unlinked, so doSave must run before
			// serialising and doLoad after.
			durableEffectStore = durableEffect;
		}

		public virtual void doLoad() {
			durableEffect = durableEffectStore;
		}

		[XmlIgnore()]
		public List<DurableEffect> durableEffect {
			// Each read builds a new list, so adding to the result does not change effect; use the
			// setter or addDurableEffect instead.
			get {
				List<DurableEffect> e = new List<DurableEffect>();
				foreach (Effect f in effect) {
					if (f is DurableEffect) {
						e.Add (f as DurableEffect);
					}
				}
				return e;
			} 
			// Drops every durable entry and keeps item effects in order, then appends the given
			// ones. The index only advances when nothing was removed at it.
			set {
				int i = 0;
				while (i < effect.Count) {
					if (effect [i] is DurableEffect) {
						effect.RemoveAt (i);
					} else {
						i++;
					}
				}
				foreach (DurableEffect e in value) {
					effect.Add (e);
				}
			}
		}

		public abstract Dice.SkillRoll checkSpell(string which, int mod = 0, int adddata = 0, int forcecost = 0);
		public abstract Dice.SingleRoll checkWeapon(string which, int mod = 0, bool checkat = true);

		public virtual bool isDead {
			get {
				// Uses current life including effect modifiers, so any total at or below zero
				// reads as dead.
				return attr ("cLE", false) <= 0;
			}
		}

		public int level {
			get { if (attribs.ContainsKey ("Level")) { return attribs ["Level"].val;} return 1; }
		}
		public abstract bool canDoMagic { get; } 

		public virtual int evadeTarget {
			// Parry minus the armour above 3, never below 1. PA 10 with RS 5 gives 10 - 2 = 8;
			// with RS 2 the armour term is 0.
			get { return Mathf.Max (1, attr ("PA", false) - Mathf.Max (0, attr ("RS", false) - 3)); }
		}

		public abstract string battleCharResource { get; }
		public virtual int battleStance { get; set; }

		protected void initbase() {
			attribs.Add ("Level", new Attribute(1));
			attribs ["LE"] = new Attribute(20);
			attribs ["cLE"] = new Attribute(20);
			attribs ["AE"] = new Attribute();
			attribs ["cAE"] = new Attribute();
			attribs ["MR"] = new Attribute();
			attribs ["RS"] = new Attribute();
			attribs ["BP"] = new Attribute(8);
			attribs ["BE"] = new Attribute(0);
			attribs ["AT"] = new Attribute(10);
			attribs ["PA"] = new Attribute(10);
			attribs ["FK"] = new Attribute(10);
			attribs["ini"] = new Attribute(0);
			attribs.Add ("MU", new Attribute(8));
			attribs.Add ("KL", new Attribute(8));
			attribs.Add ("CH", new Attribute(8));
			attribs.Add ("FF", new Attribute(8));
			attribs.Add ("GE", new Attribute(8));
			attribs.Add ("IN", new Attribute(8));
			attribs.Add ("KK", new Attribute(8));
		}

		/// <summary>
		/// A missing key counts as 0 unless baserequired is set, in which case it throws. Effect
		/// modifiers are added either way, so an effect can supply an attribute that attribs lacks.
		/// </summary>
		public int attr(string key, bool baserequired = false) {
			Attribute attrvalue = null;
			int value = 0;
			if (!attribs.TryGetValue (key, out attrvalue)) {
				if (baserequired) {
					throw new System.NotSupportedException ("Unknown Character Attribute " + key);
				}
			} else {
				value = attrvalue.val;
			}
			return value + getEffect (key);
		}

		/// <summary>
		/// Requires the key in attribs, even though attr would accept a missing one; the logged
		/// value includes effect modifiers.
		/// </summary>
		public Dice.SingleRoll checkAttribute(string which, int mod = 0) {
			if (!attribs.ContainsKey (which)) {
				throw new System.NotSupportedException ("Unknown Attribute " + which + " when trying to check against "  + mod);
			}
			Dice.SingleRoll roll = Dice.rollAttribute (attr(which, false), mod);
			string msg = shortname + " check " + which;
			if (mod > 0) {
				msg += "+" + mod.ToString();
			} else if (mod < 0) {
				msg += mod.ToString ();
			}
			msg += " (" + attr (which) + ") roll " + roll.roll.ToString() + " = " + roll.res.ToString ();
			MCPIF.LogDiceroll (msg, ConsoleLogType.skill);
			return roll;
		}

		public virtual int initiativeBase {
			// All operands are int, so the division truncates first. MU 8, IN 8 and GE 8 give 32 /
			// 5 = 6, minus BE.
			get { return Mathf.RoundToInt((attr("MU", false) * 2 + attr("IN", false) + attr("GE", false)) / 5) - attr("BE", false); }
		}

		/// <summary>
		/// Rolls the dice once and passes the total to the int overload, which applies protection
		/// and thresholds.
		/// </summary>
		public int dealDamage(string reason, Dice amount, Damagetype tp = Damagetype.physical, bool mandatory = false) {
			int finalamount = amount.roll ();
			return dealDamage (reason, finalamount, tp, mandatory);
		}

		private List<DurableEffect> killlist = new List<DurableEffect>(3);

		/// <summary>
		/// Clears all durable effects through the setter, without OnRemove, then adds a unique dead
		/// effect, which addDurableEffect accepts even for a dead character.
		/// </summary>
		public virtual void die() {
			durableEffect = new List<DurableEffect> ();
			addDurableEffect ("dead", true);
		}

		public void healDamage(int delta, bool healattempt = true, bool logconsole = false) {
			if (isDead) {
				MCPIF.LogDiceroll (shortname + " is dead and cannot be healed", ConsoleLogType.general);
				return;
			}
			// Reads the stored cLE without effects but caps at LE with effects. cLE 18, LE 20 and
			// delta 5 become delta 2.
			int le = attribs["cLE"].val;
			if (le + delta > attr ("LE", false)) {
				delta = attr("LE", false) - le;
			}
			le = le + delta;
			if (logconsole) {
				MCPIF.LogDiceroll (string.Format ("{0} regenerates {1} LE", shortname, delta), ConsoleLogType.general);
			}
			attribs ["cLE"].val = le;
			if (healattempt) {
				// Records the attempt as a unique effect holding the new life. Null comes back
				// only when the character now counts as dead, and the rest is then skipped.
				DurableEffect de = addDurableEffect ("healattempt", true);
				if (de == null) {
					return;
				}
				de.effects ["currentle"] = le;
			}
			// Infection clears on any heal attempt or on a plain heal of at least 5. After that,
			// life of 1 to 4 makes the character unconscious, and 5 or more wakes them.
			if (healattempt || delta >= 5) {
				removeDurableEffect ("wundfieber_infection", true);
			}
			if (le > 0) {
				removeDurableEffect ("dying", true);
			}
			if (le >= 5) {
				removeDurableEffect ("unconscious", true);
			} else if (le > 0) {
				addDurableEffect ("unconscious", true);
			}
		}

		/// <summary>
		/// Returns each effect's value for the key separately, in list order, whereas getEffect
		/// sums them.
		/// </summary>
		public virtual int[] getEffectList(string key) {
			List<int> result = new List<int> ();
			int value;
			for (int k = 0; k < effect.Count; k++) {
				if (effect [k].TryGetEffect (key, out value)) {
					result.Add (value);
				}
			}
			return result.ToArray();
		}

		public virtual int getEffect(string key) {
			int cval;
			int value = 0;
			for (int k = 0; k < effect.Count; k++) {
				if (effect [k].TryGetEffect (key, out cval)) {
					value += cval;
				}
			}
			return value;
		}

		/// <summary>
		/// Adds delta to the first effect whose value has the same sign. An opposite delta eats
		/// into values instead, dropping keys that reach zero and effects left without keys. With
		/// shields 3 then 4 and delta -5, the 3 is used up, delta becomes -2, and the 4 drops to 2.
		/// If no effect holds the key, nothing changes.
		/// </summary>
		public virtual void modifyEffect(string key, int delta) {
			List<Effect> killEff = new List<Effect> ();
			for (int k = 0; k < effect.Count;k++) {
				if (effect [k].effects.ContainsKey (key)) {
					int val = effect [k].effects [key];
					if (delta * val > 0) {
						effect [k].effects [key] = effect [k].effects [key] + delta;
						break;
					}
					if (Mathf.Abs(delta) <= Mathf.Abs(val)) {
						effect [k].effects [key] = effect [k].effects [key] + delta;
						if (effect [k].effects [key] == 0) {
							effect [k].effects.Remove (key);
							if (effect [k].effects.Count == 0) {
								killEff.Add (effect [k]);
							}
						}
						break;
					}
					delta += val;
					effect [k].effects.Remove (key);
					if (effect [k].effects.Count == 0) {
						killEff.Add (effect [k]);
					}
				}
			}
			// Empty effects are removed only after the loop, so index k stays valid during the
			// walk.
			foreach (Effect ef in killEff) {
				effect.Remove (ef);
			}
			sanitycheck ();
		}

		/// <summary>
		/// Physical damage loses armour RS, magical damage is absorbed by magicshield, and fire is
		/// cancelled by feuerbann or else reduced by RS and then magicshield. Other types hit in
		/// full. Returns the damage actually taken; 7 physical against RS 3 costs 4 cLE.
		/// </summary>
		public virtual int dealDamage(string reason, int finalamount, Damagetype tp = Damagetype.physical, bool mandatory = false) {
			if (finalamount > 0) {
				if (tp == Damagetype.physical) {
					int rs = attr ("RS", false);
					int totalamount = Mathf.Max (0, finalamount - rs);
					attribs ["cLE"].val -= totalamount;
					MCPIF.LogDiceroll (string.Format ("Player {0} receives {1} - {2}RS = {3} physical Damage because of {4}", shortname, finalamount, rs, totalamount, reason), ConsoleLogType.damage);
					finalamount = totalamount;
				} else if (tp == Damagetype.magical) {
					int magicshield = getEffect ("magicshield");
					if (magicshield == 0) {
						attribs ["cLE"].val -= finalamount;
					} else if (magicshield < finalamount) {
						modifyEffect ("magicshield", -magicshield);
						int totalamount = Mathf.Max (0, finalamount - magicshield);
						attribs ["cLE"].val -= totalamount;
						MCPIF.LogDiceroll (string.Format ("Player {0} receives {1} - {2}Magic Shield = {3} magical Damage because of {4}", shortname, finalamount, magicshield, totalamount, reason), ConsoleLogType.damage);
					} else {
						modifyEffect ("magicshield", -finalamount);
						magicshield -= finalamount;
						MCPIF.LogDiceroll (string.Format ("Player {0} negates {1} Damage with his Magic Shield (Strength {2} remaining) because of {3}", shortname, finalamount, magicshield, reason), ConsoleLogType.magic);
						finalamount = 0;
					}
				} else if (tp == Damagetype.fire) {
					int firebane = getEffect ("feuerbann");
					int magicshield = getEffect ("magicshield");
					if (firebane == 0) {
						int rs = attr ("RS", false);
						int totalamount = Mathf.Max (0, finalamount - rs);
						if (totalamount > 0 && magicshield > 0) {
							if (magicshield < totalamount) {
								modifyEffect ("magicshield", -magicshield);
								totalamount = Mathf.Max (0, totalamount - magicshield);
								MCPIF.LogDiceroll (string.Format ("Player {0} receives {1} - {5}RS - {2}Magic Shield = {3} magical Damage because of {4}", shortname, finalamount, magicshield, totalamount, reason, rs), ConsoleLogType.damage);
							} else {
								modifyEffect ("magicshield", -totalamount);
								magicshield -= totalamount;
								MCPIF.LogDiceroll (string.Format ("Player {0} negates {1} Damage ({4} - {5}RS) with his Magic Shield (Strength {2} remaining) because of {3}", shortname, totalamount, magicshield, reason, finalamount, rs), ConsoleLogType.magic);
								totalamount = 0;
							}
						}
						if (totalamount > 0) {
							attribs ["cLE"].val -= totalamount;
							if (rs > 0) {
								MCPIF.LogDiceroll (string.Format ("Player {0} receives {1} - {2}RS = {3} fire Damage because of {4}", shortname, finalamount, rs, totalamount, reason), ConsoleLogType.damage);
							} else {
								MCPIF.LogDiceroll (string.Format ("{0} receives {1} {2} Damage because of {3}", shortname, finalamount, tp.ToString(), reason), ConsoleLogType.damage);
							}
						} else if (magicshield == 0) {
							MCPIF.LogDiceroll (string.Format ("Player {0} receives {1} - {2}RS = {3} fire Damage because of {4}", shortname, finalamount, rs, totalamount, reason), ConsoleLogType.damage);
						}
						finalamount = totalamount;
					} else {
						MCPIF.LogDiceroll (string.Format ("{0} negates {1} {2} fire Damage with his Firebane because of {3}", shortname, finalamount, tp.ToString(), reason), ConsoleLogType.magic);
						finalamount = 0;
						if (MCPIF.cp.inBattle && MCPIF.cp.bs != null) {
							MCPIF.cp.bs.catkNoDamageReason = "firebane";
						}
					}
				} else {
					attribs ["cLE"].val -= finalamount;
					MCPIF.LogDiceroll (string.Format ("{0} receives {1} {2} Damage (othertp) because of {3}", shortname, finalamount, tp.ToString(), reason), ConsoleLogType.damage);
				}
				// Any positive incoming damage, even fully absorbed, removes every durable effect
				// carrying a somnigravis modifier.
				if (getEffect ("somnigravis") > 0) {
					removeDurableEffectWithMod ("somnigravis", true);
					MCPIF.LogDiceroll (string.Format ("Sleeping on {0} ends early because of incoming Damage", shortname), ConsoleLogType.effect);
				}
			} else {
				MCPIF.LogDiceroll (string.Format ("{0} receives NO {1} Damage because of {2}, finalamount zero", shortname, tp.ToString(), reason), ConsoleLogType.damage);
			}
			// These thresholds run even for zero damage. Players die at cLE <= -KK, are dying
			// below 0 and are unconscious below 5; others die at cLE <= 0. With KK 12: -12 dies,
			// -3 is dying, 3 is unconscious.
			bool grind = false;
			int le = attr ("cLE", false);
			int bloodloss = 0;
			if (this is PlayerCharacter) {
				bloodloss = -attr ("KK", false);
			}
			if (le <= bloodloss) {
				die ();
				grind = true;
			} else if (le < 0) {
				addDurableEffect ("dying", true);
				grind = true;
			} else if (le < 5 && this is PlayerCharacter) {
				addDurableEffect ("unconscious", true);
				grind = true;
			}
			if (bc != null) {
				bc.grounded = bc.grounded ? true : grind;
			}
			return finalamount;
		}

		/// <summary>
		/// Effects with duration -1 never expire. Battle effects expire outside battle, or once
		/// rounded start plus duration falls below the round; others compare against currentTime.
		/// dontRemoveOnExpire keeps either kind. Interval actions run for every durable effect on
		/// each call, even ones just marked expired.
		/// </summary>
		public virtual bool runEffectExpiration() {
			killlist.Clear ();
			int i = 0;
			while (i < effect.Count) {
				Effect ef = effect [i++];
				if (ef is DurableEffect) {
					DurableEffect de = ef as DurableEffect;
					if (de.effectDuration != -1) {
						if (de.isBattleEffect) {
							if (!MCPIF.cp.inBattle) {
								UnityEngine.Debug.Log("runEffExp " + shortname + ": Removing battle effect " + de.intname + ", not in battle");
								killlist.Add (de);
							} else if (Mathf.RoundToInt (de.effectStart + de.effectDuration) < MCPIF.cp.bs.round && !de.dontRemoveOnExpire ()) {
								UnityEngine.Debug.Log(string.Format("runEffExp{5}: Removing battle effect {0}, started in battleround {1}, duration {2}, current round {3}, so {4} < {3}", de.intname, de.effectStart, de.effectDuration,MCPIF.cp.bs.round,  de.effectStart + de.effectDuration, shortname));
								killlist.Add (de);
							}
						} else {
							if (de.effectStart + de.effectDuration < MCPIF.currentTime && !de.dontRemoveOnExpire ()) {
								UnityEngine.Debug.Log(string.Format("runEffExp{5}: Removing nonbattle effect {0}, started at {1}, duration {2}, current time {3}, so {4} < {3}", de.intname, de.effectStart, de.effectDuration, MCPIF.currentTime,  de.effectStart + de.effectDuration, shortname));
								killlist.Add (de);
							}
						}
					}
					if (de.hasIntervals) {
						de.executeIntervals ();
					}
				}
			}
			// Removal waits until after the scan so the index loop is not disturbed. A followup is
			// added only if it is in the repository, the character is alive, and the expiring
			// effect is not a battle effect ending outside battle.
			foreach(DurableEffect de in killlist) {
				de.OnRemove (true);
				if (de.followup != "" && DurableEffect.repo.ContainsKey (de.followup) && !isDead) {
					if (MCPIF.cp.inBattle || !de.isBattleEffect) {
						UnityEngine.Debug.Log(string.Format("runEffExp {2}: Adding followup-Effect for {0}: {1}", de.intname, de.followup, shortname));
						addDurableEffect (de.followup, de.followupunique);
					} else {
						UnityEngine.Debug.Log(string.Format("runEffExp {1}: Removing durable effect {0}", de.intname, shortname));
					}
				} else {
					UnityEngine.Debug.Log(string.Format("runEffExp {1}: Removing durable effect {0}", de.intname, shortname));
				}
				effect.Remove (de);
			}
			if (killlist.Count > 0) {
				sanitycheck ();
				return true;
			}
			return false;
		}

		public bool canAct {
			get {
				foreach (DurableEffect de in durableEffect) {
					if (de.cantact) {
						return false;
					}
				}
				return true;
			}
		}

		public virtual void sanitycheck() {
		}

		/// <summary>
		/// Returns the effect that applies, or null for a dead character unless intname is dead.
		/// </summary>
		public virtual DurableEffect addDurableEffect(string intname, bool isunique = false) {
			if (isDead && intname != "dead") {
				MCPIF.LogDiceroll ("Trying to add Effect " + intname + " to dead character " + shortname, ConsoleLogType.general);
				return null;
			}
			DurableEffect newe = new DurableEffect (intname, this);
			if (newe.type == DurableEffectBase.Type.sickness) {
				// A sickness blocked by difficulty settings is returned but never added to the
				// list, so the caller gets a non-null effect with no influence.
				if (!MCPIF.diff.CommonSickness && newe.iscommon || !MCPIF.diff.UncommonSickness && !newe.iscommon) {
					UnityEngine.Debug.Log ("NOT Adding Sickness " + intname + " because difficulty Setting prevents it");
					sanitycheck ();
					return newe;
				}
			}
			// Uniqueness is by name, and an existing copy is returned unchanged rather than
			// refreshed.
			if (isunique || newe.isunique) {
				foreach (DurableEffect de in durableEffect) {
					if (de.intname == intname) {
						sanitycheck ();
						return de;
					}
				}
			}
			// Effects sharing a group replace each other. Older members are taken out directly,
			// without OnRemove, and i steps back to revisit the shifted slot.
			if (!string.IsNullOrEmpty (newe.group)) {
				for (int i = 0; i < effect.Count; i++) {
					if (effect [i] is DurableEffect) {
						DurableEffect de = effect [i] as DurableEffect;
						if (de.group == newe.group) {
							effect.RemoveAt (i);
							i--;
						}
					}
				}
			}
			// Damage on add is dealt before the effect joins the list, so its own modifiers do not
			// apply to it yet.
			int dmg = newe.damage.roll ();
			if (dmg > 0) {
				dealDamage("addDurableEffect " + intname, dmg, newe.damagetype, true);
			}
			newe.pc = this;
			effect.Add (newe);
			newe.OnAdd ();
			// Non-battle durations are multiplied by 24 and labelled hours, so one duration unit
			// logs as 24 hours.
			MCPIF.LogDiceroll (string.Format ("{0} add Effect {1} (Duration {2}{3})", shortname, intname, newe.isBattleEffect ? newe.effectDuration : newe.effectDuration * 24, newe.isBattleEffect ? " BattleRounds" : " Hours"), ConsoleLogType.effect);
			sanitycheck ();
			return newe;
		}
		/// <summary>
		/// On a match the index stays put, because RemoveAt shifts the next entry into it. OnRemove
		/// gets false here, whereas expiry passes true.
		/// </summary>
		public virtual void removeDurableEffect(string intname, bool removeall = true) {
			int i = 0;
			bool didremove = false;
			while (i < effect.Count) {
				if (effect [i] is DurableEffect) {
					DurableEffect de = (effect [i] as DurableEffect);
					if (de.intname == intname) {
						didremove = true;
						de.OnRemove (false);
						effect.RemoveAt (i);
						if (!removeall) {
							break;
						}
					} else {
						i++;
					}
				} else {
					i++;
				}
			}
			if (didremove) {
				sanitycheck ();
			}
		}
		/// <summary>
		/// Same walk as removeDurableEffect, but it matches any durable effect that carries the
		/// modifier key, whatever its name.
		/// </summary>
		public virtual void removeDurableEffectWithMod(string modname, bool removeall = true) {
			int i = 0;
			bool didremove = false;
			while (i < effect.Count) {
				if (effect [i] is DurableEffect) {
					DurableEffect de = (effect [i] as DurableEffect);
					if (de.effects.ContainsKey (modname)) {
						didremove = true;
						de.OnRemove (false);
						effect.RemoveAt (i);
						if (!removeall) {
							break;
						}
					} else {
						i++;
					}
				} else {
					i++;
				}
			}
			if (didremove) {
				sanitycheck ();
			}
		}
		public virtual bool hasDurableEffect(string which) {
			foreach (Effect e in effect) {
				if (e is DurableEffect && (e as DurableEffect).intname == which) {
					return true;
				}
			}
			return false;
		}
		public virtual bool hasDurableEffectOfType(DurableEffectBase.Type type) {
			foreach (Effect e in effect) {
				if (e is DurableEffect && (e as DurableEffect).type == type) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// A removecnt below 0 removes all matches; otherwise removal stops after that many. A
		/// removecnt of 0 still removes one, because it reaches -1 after the first. Returns the
		/// number removed.
		/// </summary>
		public virtual int removeDurableEffectByType(DurableEffectBase.Type type, int removecnt = 1) {
			int i = 0;
			int cnt = 0;
			while (i < effect.Count) {
				if (effect [i] is DurableEffect) {
					DurableEffect de = (effect [i] as DurableEffect);
					if (de.type == type) {
						de.OnRemove (false);
						effect.RemoveAt (i);
						cnt++;
						if (removecnt < 0) {
							continue;
						}
						removecnt--;
						if (removecnt <= 0) {
							break;
						}
					} else {
						i++;
					}
				} else {
					i++;
				}
			}
			if (cnt > 0) {
				sanitycheck ();
			}
			return cnt;
		}

		public void dumpEffects() {
			string text = shortname + " Effects:\n";
			foreach (Effect e in effect) {
				text += "Effect " + e.intname + ": ";
				if (e is DurableEffect) {
					DurableEffect de = (e as DurableEffect);
					text += string.Format ("Start {0}, Duration {1}, Type {2}, Battle {3}\n    ",de.effectStart, de.effectDuration, de.type.ToString(), de.isBattleEffect.ToString());
				} else if (e is ItemEffect) {
					text += " " + (e as ItemEffect).ToString();
				}
				foreach (string key in e.effects.Keys) {
					text += " [" + key + ": " + e.effects [key].ToString () + "] ";
				}
				text += "\n";
			}
			MCPIF.LogDiceroll (text, ConsoleLogType.general);
		}

		/// <summary>
		/// Returns true for the four known types even when applying fails and only a warning is
		/// logged; false lets an override handle other types.
		/// </summary>
		protected virtual bool applyItemEffect(ItemEffect itme, ref string msg, ItemEffect addinfo = null) {
			switch (itme.type) {
			case "modifyattr":
				if (attribs.ContainsKey (itme.which)) {
					// cLE goes through healDamage without a heal attempt, so it is capped at LE
					// and updates dying and unconscious. Other c-keys are capped at their
					// unprefixed attribute including effects, for example cAE at AE.
					if (itme.which == "cLE") {
						healDamage (itme.mod, false);
					} else {
						attribs [itme.which].val += itme.mod;
						if (itme.which.Substring (0, 1) == "c") {
							if (attribs.ContainsKey (itme.which.Substring (1))) {
								attribs [itme.which].val = Mathf.Min (attribs [itme.which].val, attr (itme.which.Substring (1), false));
							} else {
								Debug.LogWarning ("Failed to Max Item effect " + itme.type + " (" + itme.which + ") of item " + itme.ofitem.name + ", Attribute " + itme.which.Substring (1) + " not found");
							}
						}
					}
				} else {
					Debug.LogWarning ("Failed to apply Item effect " + itme.type + " of item " + itme.ofitem.name + ", Attribute " + itme.which + " not found");
				}
				return true;
			case "addeffect":
				if (DurableEffect.repo.ContainsKey (itme.which)) {
					addDurableEffect (itme.which, itme.mod == 1);
				} else {
					Debug.LogWarning ("Failed to apply Item effect " + itme.type + " of item " + itme.ofitem.name + ", DurableEffect " + itme.which + " not found");
				}
				return true;
			case "removeeffect":
				if (DurableEffect.repo.ContainsKey (itme.which)) {
					removeDurableEffect (itme.which, true);
				} else {
					Debug.LogWarning ("Failed to remove Item effect " + itme.which + " of item " + itme.ofitem.name + ", DurableEffect not found");
				}
				return true;
			case "removeeffecttype":
				try {
					DurableEffectBase.Type etp = (DurableEffectBase.Type)System.Enum.Parse (typeof(DurableEffectBase.Type), itme.which);
					// A positive mod removes that many effects of the type, and anything else
					// removes all. An unknown type name throws in Enum.Parse and is only logged.
					if (itme.mod > 0) {
						removeDurableEffectByType (etp, itme.mod);
					} else {
						removeDurableEffectByType (etp, -1);
					}
				} catch (System.Exception e) {
					Debug.LogWarning ("Failed to remove Item effects of type " + itme.which + " of item " + itme.ofitem.name + ", Exception " + e.Message);
				}
				return true;
			}
			return false;
		}
	}
}
