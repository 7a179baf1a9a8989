using UnityEngine;
using System.Collections.Generic;
using System;

namespace PRIVIVAN.Model.MagicEffect
{ 
    /// <summary>
    /// Conjures a creature for a number of rounds equal to the chosen setting. Casting requires the
    /// caster to carry a "cancastradau" effect with value 1, or the constructor throws. Cost and
    /// lifetime both come from setting. Creature selection works the same way as in the other spawn
    /// spells: conjuresetting is checked, with a fallback to id 6 and a random pick. In battle, a
    /// player caster also gets spawner.placeWeaponInLoot(bs) called.
    /// </summary>
    public class Radau : BaseMagicEffectSpawn
    {
        /// <summary>
        /// The check runs at construction, so the spell object cannot be created at all without the
        /// effect.
        /// </summary>
        public Radau(int skill, Character _caster) : base(skill, _caster) { cost = 8; if (_caster.getEffect("cancastradau") != 1) { throw new RPGException("spelltxt_cantcastradau"); } }
        public override bool needSettings { get {return true;} }
        public override string settingsText { get {return "spelltxt_radau";} }
        public override int setMin { get { return 3; } }
        /// <summary>
        /// Ranges from 3 to min(sk, cAE + 3): sk 8 with cAE 4 gives 7, and the result never drops
        /// below 3.
        /// </summary>
        public override int setMax { get { return Math.Max(3, Math.Min(sk, caster.attr("cAE", false) + 3)); } }
        /// <summary>
        /// Uses max(4, ceil((5 + setting) / 2)): setting 7 gives 6, and setting 3 gives 4.
        /// </summary>
        public override int failureCost { get { return (int)Math.Max(4d, Math.Ceiling((5+setting)/2f)); } }
		
		public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
				// Setting 5 costs 10 AE and lasts 5 rounds; RestSkill does not affect either
				// value.
				effectiveCost = 5 + setting; int lifetime = setting;
			
				//resolve Monsterset etc.
				if (conjuresetting == "") { throw new RPGException("need magicsetting other than \"\" to work"); }
				if (!GlobalSettings.magic.spellsettings.ContainsKey(conjuresetting)) { throw new RPGException("magicsetting " + conjuresetting + " is not defined in globalsettings/magic/spellsettings section"); }
				List<int> creaturenames = GlobalSettings.magic.spellsettings[conjuresetting].numlist;
				// Falls back to creature id 6 when the setting lists no creatures.
				if (creaturenames.Count == 0) { creaturenames = new List<int>(); creaturenames.Add(6); }
				int selectedmonster = creaturenames[UnityEngine.Random.Range(0, creaturenames.Count)];
				if (!NPCDefinition.repo.ContainsKey(selectedmonster)) { throw new RPGException("Unknown Monsterid " + selectedmonster); }

				logDice(String.Format("Casting Radau with Lifetime {0} (RestSkill {1}), MonsterID {2})", lifetime, res.restskill, selectedmonster));
				
				if (MCPIF.cp.bs != null)
				{
					BattleState bs = MCPIF.cp.bs;
					// Spawn position and isnpc come from bs.curChar, so the caster has to be the
					// acting character.
					if (bs.curChar.chara.shortname != caster.shortname) { throw new RPGException("Caster != currentChar"); } // sanity..
					BattleCharacter spawner = bs.curChar;

					spawn = bs.spawnNewMonster(selectedmonster, spawner.position, spawner.isnpc, true);
					DurableEffect de = spawn.chara.addDurableEffect("conjuredcreature_borrowedtime",true);
					if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
					de.effectDuration = lifetime;
					// place weapon into spawners inventory
					if (caster as PlayerCharacter != null) { spawner.placeWeaponInLoot(bs); }
				}
        }
		
    }
}
