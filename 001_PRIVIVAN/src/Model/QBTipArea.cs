/*
 * Keeps a list of received tips, one entry per tip id, each holding its area, a localization key
 * built from area and id, and a DSATime created with the entry.
 */
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
    public class QBTipArea
    {
        public List<QBTipEntry> tiplist;

        public QBTipArea()
        {
            tiplist = new List<QBTipEntry>();
        }

        /// <summary>
        /// Does nothing if the id is already present, so each tip is stored once and keeps its
        /// first entry. The key joins area and id; for example, area "x" with id 7 gives "x_7".
        /// </summary>
        public void addTip(int tipid, string area)
        {
            foreach (QBTipEntry qbte in tiplist)
            {
                if (qbte.tipid == tipid) return;
            }
            tiplist.Add(new QBTipEntry(tipid, area, string.Format("{0}_{1}", area, tipid)));
        }

        public bool containsTip(int tipid)
        {
            foreach (QBTipEntry qbte in tiplist)
            {
                if (qbte.tipid == tipid) return true;
            }
            return false;
        }


    }
    public class QBTipEntry
    {
        public DSATime received;
        public int tipid;
        public string area;
        public string locastring;

        public QBTipEntry()
        {
            tipid = 0;
            area = "";
            locastring = "";
            received = new DSATime();
        }
        public QBTipEntry(int id, string areacode, string loca)
        {
            received = new DSATime();
            tipid = id;
            area = areacode;
            locastring = loca;
        }
    }
}
