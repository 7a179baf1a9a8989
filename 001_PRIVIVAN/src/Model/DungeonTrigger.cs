using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Dungeon Trigger is an Area that sets off an trigger when the player walks into
    /// </summary>
    public class Dungeontrigger
    {
        public Vector2 start;
        public Vector2 size;
        public string name;       // script called
        public string linkto; // for stairs the level name of the stairs
        public string type;      // script or stair
        public bool oneshot;

        public Dungeontrigger (System.Xml.XmlNode n)
        {
            start = new Vector2(
                XmlTools.tryGetAttributeFloat(n.Attributes["x"], 0),
                XmlTools.tryGetAttributeFloat(n.Attributes["y"], 0) );
            size = new Vector2(
                XmlTools.tryGetAttributeFloat(n.Attributes["width"], 3),
                XmlTools.tryGetAttributeFloat(n.Attributes["height"], 3) );
            type = XmlTools.tryGetAttribute(n.Attributes["type"], "trigger");
            linkto = XmlTools.tryGetAttribute(n.Attributes["linkto"], "");
            // The name attribute is required; if it is missing, this line throws.
            name = n.Attributes["name"].Value;
            // Stairs can always be reused. Other triggers fire once unless multi="true" is set.
            if (type == "stair")
                oneshot = false;
            else
                oneshot = XmlTools.tryGetAttribute(n.Attributes["multi"], "") != "true";
        }
    }


}
