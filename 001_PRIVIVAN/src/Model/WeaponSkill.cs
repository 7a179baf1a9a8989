using System;
using System.Xml;
using System.Xml.Serialization;
using PRIVIVAN;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Splits the skill value into attack and parry bonus.
    /// </summary>
    [Serializable]
    public class WeaponSkill: Skill
    {
        protected int _toat;

        [XmlAttribute("atbonus")]
        public int atbonus
        {
            get
            {
                // A negative value is split with the odd remainder on attack: -5 gives atbonus -3
                // and pabonus -2, -4 gives -2 and -2.
                if (_val < 0)
                { //gerader negativer wert - genau durch 2 teilbar, ungerade - mit abrundung auf den kleineren ganzzahligen wert teilen.
                    if ((_val % 2) == 0)
                        return (_val / 2);
                    else
                        return (_val / 2) - 1;
                }
                else
                { // wahlweise negativer AT und positiver TP-Bonus, wird auf neuer eigenschaft gespeichert.
                    // For a value of zero or more, the attack share is chosen freely and stored;
                    // parry gets the rest.
                    return _toat;
                }
            }

            set
            {
                _toat = value;
            }
        }

        public int pabonus
        {
            get
            {
                if (_val >= 0)
                {
                    // Example: value 5 with atbonus 2 gives pabonus 3.
                    return this._val - this._toat;
                }
                else
                {
                    return this._val / 2;
                }
            }
        }

        public WeaponSkill()
        {
            _toat = 0;
        }
        public WeaponSkill(SkillType type)
            : base(type)
        {
            _toat = 0;
        }
    }
}
