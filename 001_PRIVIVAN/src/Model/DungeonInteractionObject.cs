/*
 * Parses lock and trap settings for dungeon objects from XML attributes. The base class reads the
 * foramen and lockpick modifiers and the lock state. Doors add a kick-in difficulty, and chests
 * add trap type, damage dice, damage type and an extra effect. Derived constructors call the XML
 * base constructor, so the lock fields are always set before their own fields.
 */
using System;              
using UnityEngine;        
using System.Xml;

namespace PRIVIVAN.Model
{
    public class DungeonInteractionObjectData
    {

        // all Dungeonobject Types (Door, Chest, Way, Exit) inherit from this

        public int foramenmod;
        public int lockpickmod;
        public LockableState state;

        public DungeonInteractionObjectData ( XmlNode xn)
        {
            // how difficult to see/pick lock
            foramenmod = XmlTools.tryGetAttributeInt(xn.Attributes["foramenmod"], 0);
            lockpickmod = XmlTools.tryGetAttributeInt(xn.Attributes["lockpickmod"], 0);
            // The state name is parsed ignoring case and defaults to "locked"; a name that is not
            // a LockableState member makes Enum.Parse throw.
            state = (LockableState)Enum.Parse(typeof(LockableState),
                        XmlTools.tryGetAttribute(xn.Attributes["state"], "locked"),true );

        }

        /// <summary>
        /// Used without XML; state keeps the enum's default (zero) value.
        /// </summary>
        public DungeonInteractionObjectData()
        {
            // very simple defaults
            foramenmod = 2;
            lockpickmod = 2; 
        }

    }
    // Door - here we add the 'how difficult to kick in' factor
    public class DungeonDoorData : DungeonInteractionObjectData
    {
        public int runindiff;

        public DungeonDoorData ( XmlNode xn) : base(xn)
        {
            // Read from the runinmod attribute, default 2.
            this.runindiff = XmlTools.tryGetAttributeInt(xn.Attributes["runinmod"], 2);
        }
    }

    public class DungeonChestData : DungeonInteractionObjectData
    {
        public string trapType;
        public Dice trapDamage;
        public Damagetype trapDamageType;
        public string addeffect;

        public DungeonChestData ( XmlNode xn) : base(xn)
        {
            trapType = XmlTools.tryGetAttribute(xn.Attributes["trap"], "none");
            // Dice, damage type and extra effect are read only for a trapped chest; with trap
            // "none" they stay unset.
            if (trapType != "none" ) {
                trapDamage = new Dice(xn);
                trapDamageType = Damagetype.physical;
                try
                {
                    // The trap name doubles as the damage type when it matches a Damagetype
                    // member, ignoring case. Otherwise the exception is swallowed and physical
                    // stays.
                    trapDamageType = (Damagetype)
                            Enum.Parse(typeof(Damagetype),
                            trapType, true);
                } catch (Exception)
                {

                }
                addeffect = XmlTools.tryGetAttribute(xn.Attributes["addeffect"], "");
            }
        }

    }

}
