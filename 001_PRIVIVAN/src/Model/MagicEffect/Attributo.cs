/*
 * Raises one of seven attributes, chosen by setting, by a third of the rest skill rounded, at
 * least 1. For player characters the sanity check and the inventory weight are recomputed after
 * the change.
 */
using UnityEngine;
using PRIVIVAN.Model;
using PRIVIVAN.Model.MagicEffect;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Attributo : BaseMagicEffect {
        /// <summary>
        /// setting is used as an index into this array, so it must lie between 0 and 6.
        /// </summary>
        public static string[] order = {"MU","KL","CH","FF","GE","IN","KK"};
        public Attributo(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
        }

        public override bool needSettings { get { return true; } }
        public override string settingsText { get { return "magic_chooseattributo"; } }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            // Rest skill 7 gives 2.33, rounded to 2; rest skill 8 gives 2.67, rounded to 3.
            int strength = System.Math.Max(1, (int)System.Math.Round ((float)res.restskill / 3));
            logDice("Casting Attributo on " + order[setting] + " with Strength " + strength + " (RestSkill " + res.restskill + ")");
            var de = chara.addDurableEffect("attributo", true);
            if (de != null)
            {
                de.setEffect(order[setting], strength);
                if (chara as PlayerCharacter != null)
                {
                    (chara as PlayerCharacter).sanitycheck();
                    (chara as PlayerCharacter).updateInventoryWeight();
                }
            }
        }
    }
}
