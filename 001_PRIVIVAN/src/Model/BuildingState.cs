/*
 * Holds two data records: Building, which describes a placed structure read from the attributes of
 * a "building" XML element, and BuildingState, which keeps per-building values such as numbers,
 * items, restock timing and a ban end time. copyFrom overwrites one BuildingState with another in
 * a single step.
 */
using System.Xml.Serialization;
using System.Xml;


namespace PRIVIVAN.Model
{
    public class Building
    {
        public string type;
        public string trigger;
        public UnityEngine.Vector2 loc;
        public int door;
        public int logo;
        public int langid;

        public Building()
        {
            loc = new UnityEngine.Vector2(0, 0);

        }

        public Building(XmlReader rd)
        {
            if (rd.Name == "building")
            {
                type = rd.GetAttribute("type");
                trigger = rd.GetAttribute("trigger");
                door = System.Convert.ToInt32(rd.GetAttribute("door"));
                loc = new UnityEngine.Vector2();
                loc.x = (float)System.Convert.ToDouble(rd.GetAttribute("x"));
                loc.y = (float)System.Convert.ToDouble(rd.GetAttribute("y"));
                logo = System.Convert.ToInt32(rd.GetAttribute("logo"));
                langid = System.Convert.ToInt32(rd.GetAttribute("langid"));
            }
        }
    }

    public class BuildingState
    {
        public DSATime time;
        public DSATime expires;
        [XmlAttribute("val1")]
        public int val1;
        [XmlAttribute("val2")]
        public int val2;
        [XmlAttribute("val3")]
        public float val3;
        float banTimeEnd; // time - end of ban in seconds
        public ItemSet items;
        public string valname;   // type of computation for restock times, i.e. daily, weekly, monthly

        public float BanTimeEnd
        {  // time - end of ban in seconds
            get { return banTimeEnd; }
            set { banTimeEnd = value; }
        }

        public BuildingState()
        {
            // val1 starts at -1 while val2 and val3 stay 0; expires, items and valname remain null
            // until assigned.
            val1 = -1;
            time = new DSATime();
            banTimeEnd = 0;
        }

        /// <summary>
        /// Overwrites every field of this object, the private ban end included, with the values
        /// from bs; bs must not be null.
        /// </summary>
        public void copyFrom(BuildingState bs)
        {
            time = bs.time;
            expires = bs.expires;
            val1 = bs.val1;
            val2 = bs.val2;
            val3 = bs.val3;
            items = bs.items;
            valname = bs.valname;
            banTimeEnd = bs.banTimeEnd;
        }
    }

}
