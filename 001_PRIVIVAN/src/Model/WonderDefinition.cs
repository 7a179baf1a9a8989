using System;
using System.Collections.Generic;
using System.Xml;
using AiUtility;
using PRIVIVAN;
using UnityEngine;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A static repository class for Wonders
	/// </summary>
	public class WonderDefinition
	{
		/// <summary>
		/// Wonders grouped by god name; the key "all" holds wonders every god can grant. Must be
		/// filled before byGodAndState is called, since that method reads it without a null check.
		/// </summary>
		public static Dictionary<string,List<WonderDefinition>> repo;

		/// <summary>
		/// Collects all wonders the given god may grant at the given faith state to the party.
		/// </summary>
		public static List<WonderDefinition> byGodAndState(string god, int state, PartyPart pp, float wonderChance = 0.05f)
		{
			List<WonderDefinition> ret = new List<WonderDefinition>();
			// Generic wonders are always offered, whatever the roll below says.
			if(repo.ContainsKey("all"))
			{
				ret.AddRange(repo["all"]);
			}

			// With the default 0.05 the god's own wonders join the pool only on about one call in
			// twenty. A chance of 1 skips the roll so they always join.
			if(wonderChance == 1f || wonderChance >= UnityEngine.Random.value)
			{
				//some gods share their wonders with another god
				if(god == "Swafnir")
				{
					// Swafnir draws from Efferd's list, so no separate "Swafnir" key is needed in
					// the repository.
					god = "Efferd";
				}
				if(god == "Ifirn")
				{
					// Ifirn likewise draws from Firun's list.
					god = "Firun";
				}
				if(repo.ContainsKey(god))
				{
					ret.AddRange(repo[god]);
				}
			}

			//drop all wonders whose threshold is above the current state
			int i = 0;
			// Counts wonders with threshold 0. They are kept at any faith state and decide later
			// whether placeholder "none" entries are pruned.
			int freeWonders = 0;
			// Index loop instead of foreach because entries are removed in place. The index only
			// advances when nothing was removed.
			while(i < ret.Count)
			{
				// Threshold 0 is checked first so these entries are never dropped, even when state
				// is negative.
				if(ret[i].threshold == 0)
				{
					freeWonders++;
					i++;
				}
				else if(ret[i].threshold > state)
				{
					// The list is a fresh copy, so removing here leaves the repository lists
					// untouched.
					ret.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			bool anyDead = false;
			foreach(PlayerCharacter pc in pp.character)
			{
				if(pc.isDead)
				{
					anyDead = true;
					break;
				}
			}

			//a dead character always gets resurrected first
			if(anyDead)
			{
				// When someone is dead, only resurrect wonders are returned, and checkPossible is
				// not applied to them. If none passed the threshold, selection continues normally.
				List<WonderDefinition> resurrects = new List<WonderDefinition>();
				foreach(WonderDefinition w in ret)
				{
					if(w.type == "resurrect")
					{
						resurrects.Add(w);
					}
				}
				if(resurrects.Count > 0)
				{
					return resurrects;
				}
			}

			// A "none" wonder only stays when it is the sole free wonder. With two or more free
			// wonders, every free "none" entry is dropped so a free wonder with a real effect is
			// chosen instead.
			if(freeWonders > 1)
			{
				i = 0;
				while(i < ret.Count)
				{
					WonderDefinition w = ret[i];
					if(w.threshold == 0 && w.type == "none")
					{
						ret.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
			}

			// The final filter drops wonders the party gains nothing from. An empty list is
			// returned when nothing fits.
			i = 0;
			while(i < ret.Count)
			{
				WonderDefinition w = ret[i];
				if(!w.checkPossible(pp))
				{
					ret.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			return ret;
		}

		
		public int id{get; private set;}
		public string god{get; private set;}
		public string type{get; private set;} //what it does, for example: feeding, resurrect, etc.
		public string detail{get; private set;} //modifying attribute or effect to place

        public float duration { get; private set; }
        public int modifier {get; private set;} //the value to modify the attribute with
		public string loctext{get; private set;}
		///minimum faith to be able to spawn this wonder
		public int threshold {get; private set;}
		///faith cost to trigger wonder
		public int cost {get; private set;}
		public bool affectall {get; private set;}
		public bool unique {get; private set;}

		/// <summary>
		/// Missing XML values fall back to defaults: god "all", type "none", duration -1 (no time
		/// limit), cost -1, and affectall true unless set to exactly "true"/other.
		/// </summary>
		public WonderDefinition (XmlNode x)
		{
			god = XmlTools.tryGetAttribute(x.Attributes["god"],"all");
			id = XmlTools.tryGetAttributeInt(x.Attributes["id"],1, true);
			type = XmlTools.tryGetChild(x,"type","none", true);
			detail = XmlTools.tryGetChild(x,"detail","", true);
			duration = XmlTools.tryGetChildFloat(x,"duration", -1f, true);
			modifier = XmlTools.tryGetChildInt(x,"modifier",0, true);
			loctext = XmlTools.tryGetAttribute(x.Attributes["langid"],"wonder_0");
			threshold = XmlTools.tryGetChildInt(x,"threshold",0, true);
			// The default cost of -1 means execute adds one faith point, because it subtracts the
			// cost.
			cost = XmlTools.tryGetChildInt(x,"cost",-1, true);
			// Any value other than the literal "true" counts as false.
			affectall = XmlTools.tryGetAttribute(x.Attributes["affectall"],"true") == "true";
			unique = XmlTools.tryGetAttribute(x.Attributes["unique"],"false") == "true";
		}

		/**
		 * Checks whether this Wonder can be applied to the given party.
		 * 
		 * e.g. feed party when not hungry, or remove curse when there's no curse.
		 * Miraculous weapon when there are no weapons,...
		 * 
		 * @param pp The Party to check the Wonder against
		 */
		public bool checkPossible(PartyPart pp)
		{
			bool anyMatches,
				anythingSucceeded;

            // The placeholder wonder is always possible, and the uniqueness check does not apply
            // to it.
            if (type == "none")
            {
                return true;
            }

			// A unique wonder stays possible while at least one member has not had it yet.
			if(unique) //if this is a unique wonder the party can only get each one once
			{
				anyMatches = false;

				foreach(PlayerCharacter pc in pp.character)
				{
					if(!pc.hadUniqueWonder(id))
					{
						anyMatches = true;
						break;
					}
				}
				if(!anyMatches) //if all characters in the party already had this wonder we can't trigger it
				{
					return false;
				}
			}

			if(type == "resurrect")
			{
				//check that there actually is a dead character in the party
				foreach (var pc in pp.character)
				{
                    if (pc.isDead)
                    {
                        return true;
                    }
				}
				return false;
			}

			if(type == "magicweapon")
			{
				//check that there are weapons to be imbued
				foreach(PlayerCharacter pc in pp.character)
				{
					// Members who already had this unique wonder do not count as weapon holders.
					if(unique && pc.hadUniqueWonder(id))
					{
						continue;
					}

					foreach(Item i in pc.inventory.Values)
					{
						// A weapon qualifies only if it is neither magical nor broken, matching
						// what createMagicWeapon can imbue.
						var wd = (i != null) ? i.baseitem as WeaponDefinition : null;
						if((i != null) && i.slot == Item.EquipType.weapon && !i.isMagical && !i.isBroken
							&& !(wd != null && (wd.skill == "schusswaffen" || wd.skill == "wurfwaffen")))
						{
                            return true;
						}
					}
				}
				return false;
			}

			if(type == "addanalys") //at least one person has to be able to do magic
			{
				foreach(PlayerCharacter pc in pp.character)
				{
                    if (pc.canDoMagic && (!unique || !pc.hadUniqueWonder(id)))
                    {
                        return true;
                    }
				}
				return false;
			}

			if(type == "heal")
			{
				//all characters with less LE than full
				foreach(PlayerCharacter pc in pp.character)
				{
                    // Possible as soon as one member's current LE (cLE) is below their maximum LE.
                    if (pc.attr("cLE") < pc.attr("LE"))
                    {
                        return true;
                    }
				}
				return false;
			}

			if(type == "healsickness")
			{
				//any sickness
				foreach(PlayerCharacter pc in pp.character)
				{
					foreach (DurableEffect de in pc.durableEffect)
					{
                        if (de.type == DurableEffectBase.Type.sickness)
                        {
                            return true;
                        }
					}
				}
				return false;
			}


			if(type == "repairweapon")
			{
				//look for any broken weapon
				foreach(PlayerCharacter pc in pp.character)
				{
					foreach(Item i in pc.inventory.Values)
					{
						if((i != null) && i.slot == Item.EquipType.weapon && i.isBroken)
						{
							return true;
						}
					}
				}
				return false;
			}

			if(type == "addeffect")
			{
				//any character who doesn't have the effect yet
				foreach(PlayerCharacter pc in pp.character)
				{
					// This is true for a member who lacks the effect named by detail. One such
					// member makes the wonder possible.
					anythingSucceeded = true;

					foreach(DurableEffect de in pc.durableEffect)
					{
						if(de.intname == detail)
						{
							anythingSucceeded = false;
							break;
						}
					}
					if(anythingSucceeded)
						return true;
				}
				return false;
			}

			if(type == "removecurse")
			{
				foreach(PlayerCharacter pc in pp.character)
				{
					foreach(DurableEffect de in pc.durableEffect)
					{
						if(de.type == DurableEffectBase.Type.curse)
						{
							return true;
						}
					}
				}
				return false;
			}

			// Types without a check here, such as feed and the modify types, are always possible.
			return true;
		}

		/**
		 * Executes the given Wonder. This also modifies the given faith value.
		 * 
		 * 
		 * @param theparty	The Party which shall receive the wonder
		 * @param godstate	The faith state, reduced by the cost of the wonder
		 */
		public string execute(Party theparty, GeneralState godstate)
		{
			// Cost is paid before the effect runs and faith never drops below 0. Example: val 3
			// with cost 5 gives 0; cost -1 raises val by 1.
			godstate.val = Mathf.Max(0, godstate.val - cost);

			// A "none" wonder only pays its cost and returns its text.
			if(type == "none")
			{
				return loctext;
			}

			string ret = "";

			// Every effect works on theparty.ap only.
			PartyPart p = theparty.ap;

			// Type strings must match these cases exactly. An unmatched type returns an empty
			// string after the cost has already been paid.
			switch(type)
			{
				case "feed":
				ret = Feed(p);
				break;
				case "resurrect":
				ret = Resurrect(p, godstate);
				break;
				case "modifyattribute":
				ret = modifyAttribute(p);
				break;
				case "removecurse":
				ret = removeCurse(p);
				break;
				case "modifyskill":
				ret = modifySkill(p);
				break;
				case "addeffect":
				ret = addEffect(p, theparty.currentTime);
				break;
				case "magicweapon":
				ret = createMagicWeapon(p);
				break;
				case "modifyle":
				ret = modifyLE(p);
				break;
				case "addanalys":
				ret = addAnalys(p);
				break;
				case "heal":
				ret = Heal(p);
				break;
				case "healsickness":
				ret = healSickness(p);
				break;
				case "repairWeapon":
				case "repairweapon":
				ret = repairWeapon(p);
				break;
				case "modifyskillrahja":
				ret = modifySkillRahja(p);
				break;
			}
			return ret;
		}

		private string Feed(PartyPart p)
		{
			foreach(PlayerCharacter pc in p.character)
			{
				// -100 is applied to both hunger and thirst, so each is lowered by that amount.
				pc.modifyHunger(-100);
				pc.modifyThirst(-100);
			}
			return loctext;
		}

		private string Resurrect(PartyPart p, GeneralState godstate)
		{
			foreach(PlayerCharacter c in p.character)
			{
				if(c.isDead)
				{
					// Only the first dead member is revived, with 5 current LE. Both "dying" and
					// "dead" are removed so no death state remains.
					c.attribs["cLE"].val = 5;
					c.removeDurableEffect("dying");
					c.removeDurableEffect("dead");
					return LanveLio.Loca(loctext, LanveLio.Loca("text_"+godstate.sval), c.shortname);
				}
			}
			// The return value is a key, not localized text.
			return "failed_resurrect_nobody_dead";
		}

		private string modifyAttribute(PartyPart p)
		{
			if(!affectall)
			{
				//find character with lowest attribute value and modify it
				int lowest = 99;
				PlayerCharacter lowestch = null;
				foreach(PlayerCharacter c in p.character)
				{
					if(c.attr(detail) < lowest)
					{
						// Among members who have not had this unique wonder, the one with the
						// lowest value of the detail attribute is chosen.
						if(!unique || !c.hadUniqueWonder(id)) //if this was used already, try another character
						{
							lowestch = c;
							lowest = c.attr(detail);
						}
					}
				}

				lowestch.attribs[detail].val += modifier;
				if(unique) //add to the already used wonders
					lowestch.addUniqueWonder(id);
				return LanveLio.Loca(loctext,lowestch.shortname);
			}
			else
			{
				foreach(PlayerCharacter c in p.character)
				{
					if(!unique || !c.hadUniqueWonder(id)) //if this wasn't used, apply
					{
						// Every eligible member is recorded with addUniqueWonder here, even when
						// the wonder is not unique.
						c.attribs[detail].val += modifier;
						c.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}

		private string removeCurse(PartyPart p)
		{
			//remove one curse from all or one character of the party
			if(!affectall)
			{
				PlayerCharacter pc = null;
				DurableEffect de = null;
				foreach (PlayerCharacter pcc in p.character)
				{
					foreach(DurableEffect dee in pcc.durableEffect)
					{
						// Finds the first curse in party order and removes only that one.
						if (dee.type == DurableEffectBase.Type.curse)
						{
							pc = pcc;
							de = dee;
							break;
						}
					}
					if (pc != null)
						break;
				}
				pc.effect.Remove(de);
				return LanveLio.Loca(loctext,pc.shortname);
			}
			else
			{
				//character in question
				foreach (PlayerCharacter pcc in p.character)
				{
					//durable effect in question
					for (int i = 0; i < pcc.effect.Count; )
					{
						if (!(pcc.effect[i] is DurableEffect))
						{
							++i;
							continue;
						}
						
						DurableEffect de = pcc.effect[i] as DurableEffect;
						if (de.type == DurableEffectBase.Type.curse)
						{
                            pcc.effect.RemoveAt(i);
						}
						else
						{
							++i;
						}
					} 
				}
				return loctext;
			}
		}

		private string addEffect(PartyPart p, float currenttime)
		{
			DurableEffect de = new DurableEffect(detail);
			// A duration of -1 means the timing fields are left unset on the effect.
			if(duration != -1f)
			{
				de.effectStart = currenttime;
				de.effectDuration = duration;
			}
			if(!affectall)
			{
				//random character
                bool retry = false;
                // Up to 50 random draws look for a member without the effect. Hitting the limit
                // returns a failure key even when such a member exists but was never drawn.
                int count = 50;
                PlayerCharacter pc;

                do
                {
                    count--;
                    pc = p.character[UnityEngine.Random.Range(0,p.character.Count)];
                    if(!pc.hasDurableEffect(detail))
                    {
                            retry = true;
                    }
                }
                while(!retry && count > 0);

                if(retry == false)
                {
                	return "failed_effect_everybody_has_" + detail;
                }

				de.pc = pc;
				pc.effect.Add(de);
				return LanveLio.Loca(loctext,pc.shortname);
			}
			else
			{
				foreach(PlayerCharacter pc in p.character)
				{
					// Each member gets its own copy built from the template effect, so members do
					// not share one instance.
					pc.effect.Add(new DurableEffect(de));
				}
				return loctext;
			}
		}

		private string createMagicWeapon(PartyPart p)
		{
			List<ItemSet.ItemEntry> candidates = new List<ItemSet.ItemEntry>();
            PlayerCharacter pc;
            for (int i = 0; i < p.character.Count; i++)
			{
                pc = p.character[i];
				if(!unique || !pc.hadUniqueWonder(id))
				{
					//first find all weapons, then select a random one
					foreach(Item item in pc.inventory.Values)
					{
						if(item != null)
						{
							var b = item.baseitem as WeaponDefinition;
							if(item != null && b != null && !item.isBroken && !item.isMagical)
							{
								//these weapons cannot be magicalized
								if(b.skill == "schusswaffen" || b.skill == "wurfwaffen")
								{
									continue;
								}
								//record weapons
								ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
								// The member's index is stored so the owner can be marked and
								// named after the random pick.
								ie.originpc = i;
								ie.item = item;
								candidates.Add(ie);
							}
						}
					}
				}
			}

			//select one randomly
			ItemSet.ItemEntry choice = candidates[UnityEngine.Random.Range(0,candidates.Count)];
			choice.item.isMagical = true;
			if(unique)//add to the already used wonders
				p.character[choice.originpc].addUniqueWonder(id);

			return LanveLio.Loca(loctext,choice.item.name,p.character[choice.originpc].shortname);
		}

		private string modifyLE(PartyPart p)
		{
			if(!affectall)
			{
				//random character
				var chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
				// Redraws at random until a member without this unique wonder comes up. The loop
				// only ends if such a member exists.
				while(unique && chosenone.hadUniqueWonder(id))
				{
					//retry until one is selected who didn't have or a full party
					chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
				}
				if(unique)//add to the already used wonders
					chosenone.addUniqueWonder(id);
				// The LE gain is rolled with Dice.roll using modifier, and the rolled amount
				// appears in the message.
				int LE = Dice.roll(6,0,modifier);
				chosenone.attribs["LE"].val += LE;
				return LanveLio.Loca(loctext,chosenone.shortname,LE);
			}
			else
			{
				foreach(PlayerCharacter chosenone in p.character)
				{
					if(!unique || !chosenone.hadUniqueWonder(id))
					{
						chosenone.attribs["LE"].val += Dice.roll(6,0,modifier);
						if(unique)//add to the already used wonders
							chosenone.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}

		private string addAnalys(PartyPart p)
		{
			if(!affectall)
			{
				//random magic character
				List<PlayerCharacter> candidates = new List<PlayerCharacter>();
				foreach(PlayerCharacter pc in p.character)
				{
                    if (pc.canDoMagic)
                    {
                        candidates.Add(pc);
                    }
				}

                // The first pick is a magic user. Retries draw from the magic users as well.
                PlayerCharacter chosenone = candidates[UnityEngine.Random.Range(0,candidates.Count)];

                while(unique && chosenone.hadUniqueWonder(id))
                {
                    //retry until a character is selected who either had none or has a full party
                    chosenone = candidates[UnityEngine.Random.Range(0,candidates.Count)];
                }

                if(unique)//add to the already used wonders
                    chosenone.addUniqueWonder(id);

                // Magicians raise "analues"; other magic users raise "odemarcanum".
                if(chosenone.klasse.cclass == "magician")
                {
                    chosenone.magicskills["analues"].val += modifier;
                }
                else
                {
                    chosenone.magicskills["odemarcanum"].val += modifier;
                }
                return LanveLio.Loca(loctext,chosenone.shortname);
			}
			else
			{
				foreach(PlayerCharacter pc in p.character)
				{
                    if (pc.canDoMagic)
                    {
                        if(!unique || !pc.hadUniqueWonder(id))
						{
							if(pc.klasse.cclass == "magician")
							{
								pc.magicskills["analues"].val += modifier;
							}
							else
							{
								pc.magicskills["odemarcanum"].val += modifier;
							}
							if(unique)//add to the already used wonders
								pc.addUniqueWonder(id);
					}
					}
				}
				return loctext;
			}
		}

		private string Heal(PartyPart p)
		{
			foreach(PlayerCharacter pc in p.character)
			{
				if(!unique || !pc.hadUniqueWonder(id))
				{
					// Heals by the full maximum LE, then also clears sickness and poison.
					pc.healDamage(pc.attribs["LE"].val, false, false);
					pc.removeDurableEffectByType(DurableEffectBase.Type.sickness);
					pc.removeDurableEffectByType(DurableEffectBase.Type.poison);
					if(unique)//add to the already used wonders
						pc.addUniqueWonder(id);
				}
			}
			return loctext;
		}

		private string healSickness(PartyPart p)
		{
			if(!affectall)
			{
				//random sickness
				PlayerCharacter pcc = null;
				foreach(PlayerCharacter pc in p.character)
				{
					foreach(DurableEffect de in pc.durableEffect)
					{
						if(de.type == DurableEffectBase.Type.sickness)
						{
							if(!unique || !pc.hadUniqueWonder(id))
							{
								pcc = pc;
								break;
							}
						}
					}
					if(pcc != null)
						break;
				}

				// Clears poison as well as sickness for the first eligible sick member in party
				// order.
				pcc.removeDurableEffectByType(DurableEffectBase.Type.sickness);
				pcc.removeDurableEffectByType(DurableEffectBase.Type.poison);
				if(unique)//add to the already used wonders
					pcc.addUniqueWonder(id);
				return LanveLio.Loca(loctext,pcc.shortname);
			}
			else
			{
				foreach(PlayerCharacter pc in p.character)
				{
					if(!unique || !pc.hadUniqueWonder(id))
					{
						pc.removeDurableEffectByType(DurableEffectBase.Type.sickness);
						pc.removeDurableEffectByType(DurableEffectBase.Type.poison);
						if(unique)//add to the already used wonders
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}

		private string repairWeapon(PartyPart p)
		{
			if(!affectall)
			{
				//random weapon all come from different characters
				List<ItemSet.ItemEntry> candidates = new List<ItemSet.ItemEntry>();
				for (int i = 0; i < p.character.Count; i++)
				{
					PlayerCharacter pc = p.character[i];
					if(!unique || !pc.hadUniqueWonder(id))
					{
					//first find all weapons, then select a random one
					foreach(Item item in pc.inventory.Values)
					{
						if(item != null)
						{
							var b = item.baseitem as WeaponDefinition;
							if(item != null && b != null && item.isBroken)
							{
								//record weapons
								ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
                                ie.originpc = i;
								ie.item = item;
								candidates.Add(ie);
							}
						}
					}
					}
				}

				ItemSet.ItemEntry choice = candidates[UnityEngine.Random.Range(0,candidates.Count)];
				if(unique)//add to the already used wonders
					p.character[choice.originpc].addUniqueWonder(id);
				// The owner is recorded before the weapon is repaired; the message names both the
				// item and its owner.
				choice.item.isBroken = false;

				return LanveLio.Loca(loctext,choice.item.name,p.character[choice.originpc].shortname);
			}
			else
			{
				//all weapons all come from different characters
                PlayerCharacter pc;
                foreach (PlayerCharacter pcc in p.character)
				{
                    pc = pcc;
					if(!unique || !pc.hadUniqueWonder(id))
					{
						foreach(Item item in pc.inventory.Values)
						{
                            if (item != null)
                            {
                                var b = item.baseitem as WeaponDefinition;
                                if (b != null && item.isBroken)
                                {
                                    item.isBroken = false;
                                }
                            }
						}
						if(unique)//add to the already used wonders
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}

		private void executeModifySkill(PlayerCharacter chosenone)
		{
			// detail is looked up in skills first, then weapon skills, then spells. An unknown
			// name is only logged, but the unique wonder is still recorded.
			if(chosenone.skills.ContainsKey(detail))
			{
                chosenone.skills[detail].val += modifier;
            }
            else if (chosenone.weaponskills.ContainsKey(detail))
            {
                chosenone.weaponskills[detail].val += modifier;
            }
            else if (chosenone.magicskills.ContainsKey(detail))
			{
                chosenone.magicskills[detail].val += modifier;
            }
			else
			{ 
				MCPIF.LogDiceroll("Unknown Talent/Spell '" + detail + "'", ConsoleLogType.general);
			}
            if(unique)//add to the already used wonders
                chosenone.addUniqueWonder(id);
		}

		private string modifySkill(PartyPart p)
		{
			if(!affectall)
			{
				bool anyonePossible = false;
				for(int i = 0; i < p.character.Count; ++i)
				{
					// This check ignores the unique flag, so it applies to non-unique wonders too.
					if(!p.character[i].hadUniqueWonder(id))
					{
						anyonePossible = true;
						break;
					}
				}
				if(!anyonePossible) 	//all characters have already gotten this wonder - exit
				{
					MCPIF.LogError("Everybody in the party already had this wonder, bailing out");
					// When everyone has already had the wonder, the first member's name is still
					// returned in the text although nothing changed.
					return LanveLio.Loca(loctext,p.character[0].shortname);
				}

				//random character
				PlayerCharacter chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
                //just retry until a character is selected who either had none or has a full party
                while(unique && chosenone.hadUniqueWonder(id))
                {
                    chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
                }
                executeModifySkill(chosenone);
                return LanveLio.Loca(loctext,chosenone.shortname);
            }
            else
            {
                foreach(PlayerCharacter pc in p.character)
				{
					if(!unique || !pc.hadUniqueWonder(id))
					{
						executeModifySkill(pc);
					}
				}
				return loctext;
			}
		}

		private string modifySkillRahja(PartyPart p)
		{
			if(!affectall)
			{
				//random character
				PlayerCharacter chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
                while(unique && chosenone.hadUniqueWonder(id))
                {
                chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
                }

				// Both skills are raised by the same modifier.
				chosenone.skills["tanzen"].val += modifier;
				chosenone.skills["betoeren"].val += modifier;
				if(unique)
					chosenone.addUniqueWonder(id);
				return LanveLio.Loca(loctext,chosenone.shortname);
			}
			else
			{
				foreach(PlayerCharacter pc in p.character)
				{
					if(!unique || !pc.hadUniqueWonder(id))
					{
						pc.skills["tanzen"].val += modifier;
						pc.skills["betoeren"].val += modifier;
						if(unique)
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}
	}
}
