/*
 * Reads a ritual and its levels from XML. Each level names an input item and its level, a skill
 * check with a modifier, a cost and a result item. Missing nodes fall back to defaults, and a
 * level without a result node produces the same item one level higher.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
    public class MagicRitual
    {

        public string id { get; private set; }
        public string langid { get; private set; }
        public string name { get { return LanveLio.Loca(langid); } }
        public string blockeffect { get; private set; }
        public List<Level> level;


        public MagicRitual(XmlNode x)
        {
            // A missing id attribute defaults to "ritual".
            this.id = XmlTools.tryGetAttribute(x.Attributes["id"], "ritual");
            this.langid = XmlTools.tryGetAttribute(x.Attributes["langid"], "");
            this.blockeffect = XmlTools.tryGetChild(x, "effect", "", true);
            this.level = new List<Level>();
            // Every level child becomes one Level in document order, and each Level points back to
            // this ritual.
            var lNodeList = x.SelectNodes("level");
            foreach (XmlNode xNode in lNodeList)
            {
                level.Add(new Level(xNode, this));
            }
        }

        public class Level
        {
            public string langid { get; private set; }
            public string name { get { return LanveLio.Loca(langid); } }
            public int itemid { get; private set; }
            public int level { get; private set; }
            public string checkskill { get; private set; }
            public int checkmod { get; private set; }
            public int cost { get; private set; }
            public int resultitemid { get; private set; }
            public int resultitemlevel { get; private set; }
            public MagicRitual mr { get; private set; }

            public Level(XmlNode x, MagicRitual parent)
            {
                // A null node leaves every field at its default, with mr unset.
                if (x != null)
                {
                    this.langid = XmlTools.tryGetAttribute(x.Attributes["langid"], "");
                    this.itemid = XmlTools.tryGetChildInt(x, "item", -1, true);
                    // The level attribute is read from the item node only when an item was given;
                    // -1 marks no input item and gives level 0.
                    if (this.itemid != -1)
                    {
                        this.level = XmlTools.tryGetAttributeInt(x.SelectSingleNode("item").Attributes["level"], 0, true);
                    }
                    else
                    {
                        this.level = 0;
                    }
                    XmlNode lCheckNode = x.SelectSingleNode("check");
                    if (lCheckNode != null)
                    {
                        // Without a check node the skill defaults to "magiek" with modifier 0, the
                        // same values used when the node lacks those children.
                        this.checkskill = XmlTools.tryGetChild(lCheckNode, "skill", "magiek", true);
                        this.checkmod = XmlTools.tryGetChildInt(lCheckNode, "mod", 0, true);
                    }
                    else
                    {
                        this.checkskill = "magiek";
                        this.checkmod = 0;
                    }
                    this.cost = XmlTools.tryGetChildInt(x, "cost", 20, true);
                    XmlNode lResultNode = x.SelectSingleNode("result");
                    // A result node without an item child gives resultitemid -1 and leaves
                    // resultitemlevel at 0. Without any result node the result is the input item
                    // one level up: item 12 at level 2 yields item 12 at level 3, and no input
                    // item gives -1 at level 1.
                    if (lResultNode != null)
                    {
                        this.resultitemid = XmlTools.tryGetChildInt(lResultNode, "item", -1, true);
                        if (this.resultitemid != -1)
                        {
                            this.resultitemlevel = XmlTools.tryGetAttributeInt(lResultNode.SelectSingleNode("item").Attributes["level"], 0, true);
                        }
                    }
                    else
                    {
                        this.resultitemid = this.itemid;
                        this.resultitemlevel = this.level + 1;
                    }
                    this.mr = parent;
                }
            }
        }
    }
}
