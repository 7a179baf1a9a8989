/*
 * Describes one spell read from an XML node. On top of what SkillType reads, it parses difficulty,
 * usage flags, range, the magic-resistance flag, cost and effect strings, the animation index and
 * school numbers. executor turns the effect name into a new BaseMagicEffect for one cast, given
 * the effective skill value and the caster. MagicSkill calls it in prepare, and reads cost,
 * difficulty, resistMR and range from this type.
 */
using System.Xml;

namespace PRIVIVAN.Model
{
    public class MagicSkillType: SkillType
    {
        /// <summary>
        /// Filled from the school child nodes in document order. Stays null when the node has no
        /// school children.
        /// </summary>
        public int[] schools;
        public string origin;
        /// <summary>
        /// Kept as text. MagicSkill.calculateCost parses it when no effect is prepared and falls
        /// back to 0 when it is not a plain integer.
        /// </summary>
        public string cost;
        public int difficulty;
        public bool isbattle;
        public bool isnobattle;
        public bool ismelee;
        /// <summary>
        /// Reach of the spell. It is -1 when the attribute is "zfw"; then rangezfw is set and
        /// MagicSkill.range uses the skill value instead.
        /// </summary>
        public int range;
        public bool rangezfw;
        public string spelleffect;
        public string visual;
        public int anim;
        public bool resistMR;
        public string magicsettings;

        public MagicSkillType(XmlNode nd) :
            base(nd)
        {
            this.origin = XmlTools.tryGetAttribute(nd.Attributes["origin"]);
            this.difficulty = XmlTools.tryGetAttributeInt(nd.Attributes["difficulty"]);
            // Only the value 1 sets these flags. A missing attribute reads as 0, so the flag is
            // false.
            this.isbattle = XmlTools.tryGetAttributeInt(nd.Attributes["usebattle"],0,true)== 1;
            this.isnobattle = XmlTools.tryGetAttributeInt(nd.Attributes["usenobattle"],0,true) == 1;
            string tmpstr = XmlTools.tryGetAttribute(nd.Attributes["range"]);
            if(tmpstr == "zfw")
            {
                range = -1;
                rangezfw = true;
            }
            else
            {
                // A missing range attribute gives 1.
                range = XmlTools.tryGetAttributeInt(nd.Attributes["range"], 1, true);
            }
            // Melee means range below 2. This includes the "zfw" case, since range is -1 there.
            // For example, range 1 gives true and range 3 gives false.
            this.ismelee = range < 2;
            resistMR = XmlTools.tryGetAttributeInt(nd.Attributes["resistmr"], 0, true) == 1;
            // Defaults when a child is missing: cost "0", effect "-", visual "-", anim 2,
            // magicsettings empty. The effect "-" matches no case in executor, so it throws there.
            cost = XmlTools.tryGetChild(nd, "cost", "0", true);
            spelleffect = XmlTools.tryGetChild(nd, "effect", "-", true);
            visual = XmlTools.tryGetChild(nd, "visual", "-", true);
            anim = XmlTools.tryGetChildInt(nd, "anim", 2, true);
            this.magicsettings = XmlTools.tryGetChild(nd, "magicsettings", "", true);
            XmlNodeList nl = nd.SelectNodes("school");
            if(nl.Count > 0)
            {
                schools = new int[nl.Count];
                int count = 0;
                int tmp;
                foreach(XmlNode schnode in nl)
                {
                    // -1 marks text not read as a number. Such school nodes are skipped, and count
                    // only advances for accepted values.
                    tmp = XmlTools.tryGetInnertextInt(schnode, -1, false);
                    if (tmp != -1)
                    {
                        schools[count] = tmp;
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new effect object on every call. Most cases return directly. The four cases
        /// that break (geisterruf, skelettarius, radau, genericspawn) build a BaseMagicEffectSpawn
        /// and continue to the shared tail, which copies magicsettings. The match is
        /// case-sensitive.
        /// </summary>
        public BaseMagicEffect executor(int effSkillValue, Character caster)
        {
            BaseMagicEffectSpawn ret;
            switch (this.spelleffect)
            {
                case "geisterruf":
                    ret = new MagicEffect.Geisterruf(effSkillValue, caster);
                    break;
                case "skelettarius":
                    ret = new MagicEffect.Skelettarius(effSkillValue, caster);
                    break;
                case "adlerauge":
                    return new MagicEffect.Adlerauge(effSkillValue, caster);
                case "karnifilo":
                    return new MagicEffect.KarnifiloRaserei(effSkillValue, caster);
                case "verwandlung":
                    return new MagicEffect.Verwandlung(effSkillValue, caster);
                case "analues":
                    return new MagicEffect.Analues(effSkillValue, caster);
                case "arcano":
                    return new MagicEffect.ArcanoPsychostabilis(effSkillValue, caster);
                case "armatrutz":
                    return new MagicEffect.Armatrutz(effSkillValue, caster);
                case "paralue":
                    return new MagicEffect.Paralue(effSkillValue, caster);
                case "axxeleratus":
                    return new MagicEffect.Axxeleratus(effSkillValue, caster);
                case "balsam":
                    return new MagicEffect.Balsam(effSkillValue, caster);
                case "bandundfessel":
                    return new MagicEffect.BandundFessel(effSkillValue, caster);
                case "bannbaladin":
                    return new MagicEffect.Bannbaladin(effSkillValue, caster);
                case "blitz":
                    return new MagicEffect.Blitzdichfind(effSkillValue, caster);
                case "beherrschung":
                    return new MagicEffect.BeherrschungBrechen(effSkillValue,caster);
                case "flimflam":
                    return new MagicEffect.FlimFlam(effSkillValue, caster);
                case "fulminictus":
                    return new MagicEffect.Fulminictus(effSkillValue, caster);
                case "gardianum":
                    return new MagicEffect.Gardianum(effSkillValue, caster);
                case "grverwirrung":
                    return new MagicEffect.GrVerwirrung(effSkillValue, caster);
                case "harmlos":
                    return new MagicEffect.HarmloseGestalt(effSkillValue, caster);
                case "herrtierreich":
                    return new MagicEffect.HerrTierreich(effSkillValue, caster);
                case "hexenspeichel":
                    return new MagicEffect.Hexenspeichel(effSkillValue, caster);
                case "horriphobus":
                    return new MagicEffect.Horriphobus(effSkillValue, caster);
                case "ignifaxius":
                    return new MagicEffect.Ignifaxius(effSkillValue, caster);
                case "kraehenruf":
                    return new MagicEffect.Kraehenruf(effSkillValue, caster);
                case "magischerraub":
                    return new MagicEffect.MagischerRaub(effSkillValue, caster);
                case "odemarcanum":
                    return new MagicEffect.OdemArcanum(effSkillValue, caster);
                case "klarumpurum":
                    return new MagicEffect.KlarumPurum(effSkillValue, caster);
                case "penetrizzel":
                    return new MagicEffect.Penetrizzel(effSkillValue, caster);
                case "plumbumbarum":
                    return new MagicEffect.Plumbumbarum(effSkillValue, caster);
                case "ruhekoerper":
                    return new MagicEffect.RuheKoerper(effSkillValue, caster);
                case "sanftmut":
                    return new MagicEffect.Sanftmut(effSkillValue, caster);
                case "scharfesauge":
                    return new MagicEffect.Falkenauge(effSkillValue, caster);
                case "somnigravis":
                    return new MagicEffect.Somnigravis(effSkillValue, caster);
                case "eisenrost":
                    return new MagicEffect.Eisenrost(effSkillValue, caster);
                case "boeserblick":
                    return new MagicEffect.BoeserBlick(effSkillValue, caster);
                case "feuerbann":
                    return new MagicEffect.LeibdesFeuers(effSkillValue, caster);
                case "zwingtanz":
                    return new MagicEffect.Zwingtanz(effSkillValue, caster);
                case "attributo":
                    return new MagicEffect.Attributo(effSkillValue, caster);
                case "radau":
                    ret = new MagicEffect.Radau(effSkillValue, caster);
                    break;
                case "genericspawn":
                    // GenericSpawn is the only effect that also receives this spell type.
                    ret = new MagicEffect.GenericSpawn(effSkillValue, caster, this);
                    break;
                // Any name not listed, including the "-" default, throws RPGException instead of
                // returning null.
                default:
                    throw new RPGException("Magic Effect " + this.spelleffect + " unknown");
            }
            // Reached only by the four spawn cases, so effects returned directly never get
            // magicsettings.
            ret.conjuresetting = this.magicsettings;
            return ret;
        }
    }
}
