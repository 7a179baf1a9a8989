namespace PRIVIVAN.Model {
    /// <summary>
    /// Armor and shields: &lt;armor at="" pa="" armor=""/&gt;; armor is the RS it gives.
    /// </summary>
    public class ArmorDefinition : ItemDefinition {
        public int at { get; protected set; }
        public int pa { get; protected set; }
        public int armor { get; protected set; }

        public ArmorDefinition() {}

        public override void load(System.Xml.XmlNode oneitem) {
            base.load(oneitem);
            System.Xml.XmlNode armnode = oneitem.SelectSingleNode("armor");
            at = XmlTools.tryGetAttributeInt(armnode.Attributes["at"], 0, true);
            pa = XmlTools.tryGetAttributeInt(armnode.Attributes["pa"], 0, true);
            armor = XmlTools.tryGetAttributeInt(armnode.Attributes["armor"], 0, true);
            // As with weapons, only non-zero values become equip effects.
            if (at != 0)
                _effects.Add(new ItemEffect("equip", "AT", at, _origid));
            if (pa != 0)
                _effects.Add(new ItemEffect("equip", "PA", pa, _origid));
            if (armor != 0)
                _effects.Add(new ItemEffect("equip", "RS", armor, _origid));
        }
    }
}
