/*
 * Describes one skill or spell read from XML: localization id, internal name, group, base type and
 * the three attributes used in a check. getCheck and getLoca build display text through LanveLio.
 */
using System;
using System.Linq;
using System.Xml;

namespace PRIVIVAN.Model
{
    public class SkillType
    {
        public string langid;
        public string intname;
        public BaseType sktype;
        public int groupid;
        public string attrib1;
        public string attrib2;
        public string attrib3;

        public SkillType()
        {
        }
        public SkillType(XmlNode nd)
        {
            // Only skill and spell elements are accepted. Any other element name throws
            // NotSupportedException.
            if(nd.Name == "skill" || nd.Name == "spell") {
                this.langid = XmlTools.tryGetAttribute(nd.Attributes["langid"]);
                this.groupid = XmlTools.tryGetAttributeInt(nd.Attributes["group"], 0, true);
                this.intname = XmlTools.tryGetAttribute(nd.Attributes["intname"], "");
                string tmpstr = XmlTools.tryGetAttribute(nd.Attributes["type"]);
                // "waffe" and "fw" select the weapon types. Any other value, including a missing
                // attribute, gives standard.
                switch (tmpstr)
                {
                    case "waffe":
                        sktype = BaseType.waffe;
                        break;
                    case "fw":
                        sktype = BaseType.fernwaffe;
                        break;
                    default:
                        sktype = BaseType.standard;
                        break;
                }
                // The element name overrides the type attribute, so a spell element always ends up
                // as magie.
                if (nd.Name == "spell")
                    sktype = BaseType.magie;
                // Only magie and standard types read the three check attributes. Weapon types
                // leave them null.
                if(sktype == BaseType.magie || sktype == BaseType.standard)
                {
                    attrib1 = XmlTools.tryGetAttribute(nd.Attributes["attr1"], "");
                    attrib2 = XmlTools.tryGetAttribute(nd.Attributes["attr2"], "");
                    attrib3 = XmlTools.tryGetAttribute(nd.Attributes["attr3"], "");
                }
            }
            else
            {
                throw new NotSupportedException("Skill can only be read from 'Skill' member");
            }
        }
        public string getCheck()
        {
            LanveLio cloc = LanveLio.instance;
            return string.Format("{0}: {1}/{2}/{3}", cloc.Get("text_check"), cloc.GetAttrib(attrib1), cloc.GetAttrib(attrib2), cloc.GetAttrib(attrib3));
        }

        /// <summary>
        /// Prefixes the id, so langid "x" looks up "text_x".
        /// </summary>
        public string getLoca()
        {
            return LanveLio.Loca("text_" + langid);
        }
    }
}
