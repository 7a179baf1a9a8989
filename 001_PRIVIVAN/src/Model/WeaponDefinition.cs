/*
 * Reads a weapon's combat values from the "weapon" child of an item node and rolls its damage.
 * Non-zero AT and PA values also become equip effects. A damage roll is the dice result plus a
 * strength bonus, or 0 when the strength is below the minimum.
 */
using UnityEngine;

namespace PRIVIVAN.Model {
    public class WeaponDefinition : ItemDefinition, IItemBreakable {
        protected string _skill;
        protected int _pa;
        protected int _at;
        protected int _bf;
        protected int _kkfrom;
        protected int _kkevery;
        protected int _minkk;
        protected Dice _basedamage;
        public string skill{ get{ return _skill; } }
        public int at{ get { return _at; } }
        public int pa{ get{ return _pa; } }
        public int kkfrom{ get{ return _kkfrom; } }
        public int kkevery{ get{ return _kkevery; } }
        public int baseBF{ get{ return _bf; } }
        public Dice damage{ get{ return _basedamage; } }

        public WeaponDefinition() {}

        /// <summary>
        /// The base item data is loaded first, and the AT and PA effects are appended to _effects
        /// afterwards.
        /// </summary>
        public override void load(System.Xml.XmlNode oneitem) {
            base.load(oneitem);
            System.Xml.XmlNode wpnnode = oneitem.SelectSingleNode("weapon");
            _skill = XmlTools.tryGetAttribute(wpnnode.Attributes["skill"], "");
            _bf = XmlTools.tryGetAttributeInt(wpnnode.Attributes["bf"], 0, true);
            _at = XmlTools.tryGetAttributeInt(wpnnode.Attributes["at"], 0, true);
            _pa = XmlTools.tryGetAttributeInt(wpnnode.Attributes["pa"], 0, true);
            _minkk = XmlTools.tryGetAttributeInt(wpnnode.Attributes["minkk"], 0, true);
            _kkfrom = XmlTools.tryGetAttributeInt(wpnnode.Attributes["kkfrom"], 0, true);
            _kkevery = XmlTools.tryGetAttributeInt(wpnnode.Attributes["kkevery"], 0, true);
            _basedamage = new Dice(wpnnode);
            if (_at != 0)
                _effects.Add(new ItemEffect("equip", "AT", _at, _origid));
            if (_pa != 0)
                _effects.Add(new ItemEffect("equip", "PA", _pa, _origid));
        }

        /// <summary>
        /// A wielder below _minkk deals 0 damage; since _minkk defaults to 0, a missing attribute
        /// means no minimum.
        /// </summary>
        public int rollDamage(int kk) {
            if (kk < _minkk)
                return 0;
            return _basedamage.roll() + kkmod(kk);
        }

        /// <summary>
        /// The bonus is 1 at _kkfrom and rises by 1 for each further _kkevery points. For example,
        /// with kkfrom 14 and kkevery 3, kk 19 gives 1 + 5/3 = 2, while kk 13 gives 0. A zero
        /// kkfrom or kkevery turns the bonus off and also keeps the division from hitting zero.
        /// </summary>
        public int kkmod(int kk) {
            int res = 0;
            if (_kkfrom > 0 && _kkevery > 0 && kk >= _kkfrom)
                res = 1 + (kk - _kkfrom) / _kkevery;
            return res;
        }
    }
}
