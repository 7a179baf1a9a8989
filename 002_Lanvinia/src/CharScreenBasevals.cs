/*
 * Fills this page's attribute views from the current character and handles their highlighting.
 * updatePC picks a comparison value for each view from its dataID, and for RS it removes the RS
 * share of an active armatrutz effect. setLevelupMode lets the base class switch mode and then
 * refreshes the views.
 */
using PRIVIVAN.Model;
using Error = System.Exception;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharScreenBasevals : CharScreenPage
{

    public AttributeView[] baseVals;

    private string colorize(string what, string col)
    {
        return string.Format("[{0}]{1}[-]", col, what);
    }
    /// <summary>
    /// Wraps cval in colour markup by comparing it with bval: higher uses pluscol, lower uses
    /// minuscol and equal uses normalcol. For example, bval 10 and cval 12 give "[pluscol]12[-]".
    /// An equal value with an empty normalcol comes back as plain text.
    /// </summary>
    private string colorizedvalue(int bval, int cval, string pluscol, string minuscol, string normalcol)
    {
        if (cval > bval)
            return colorize(cval.ToString(), pluscol);
        else if (cval < bval)
            return colorize(cval.ToString(), minuscol);
        else
            if (normalcol != string.Empty)
            return colorize(cval.ToString(), normalcol);
        return cval.ToString();
    }


    //Updatet die gesammten Werte
    public override void updatePC()
    {
        if (pc == null)
        {
            return;
        }
        int rs = pc.attr("RS", false);
        int ao = 0;
        DurableEffect da = null;
        // Only one effect is used, and armatrutz is checked first, so the _oob variant counts only
        // when armatrutz is absent.
        if (pc.hasDurableEffect("armatrutz"))
            da = pc.addDurableEffect("armatrutz", true);
        else if (pc.hasDurableEffect("armatrutz_oob"))
            da = pc.addDurableEffect("armatrutz_oob", true);

        if (da != null)
            ao = da.effects["RS"];

        foreach (AttributeView v in baseVals)
        {
            if (v.dataID.Length == 2)
            {
                if (v.dataID != "RS")
                    v.SetValue(pc.attr(v.dataID, false), pc.attribs[v.dataID].val);
                else
                    v.SetValue(rs, rs - ao);
            }
            else {
                int baseval = pc.attr(v.dataID, false);
                // Longer IDs take their limit from the attribute named by the ID without its first
                // character, so "abc" reads "bc".
                v.upperLimit = pc.attr(v.dataID.Substring(1), false);
                v.SetValue(baseval, baseval);
            }
        }

    }

    public override void setLevelupMode(bool on)
    {
        base.setLevelupMode(on);
        updatePC();
    }

    private static Dictionary<string, int> nn = new Dictionary<string, int>() { 
      { "atbase", 3 },
      {"pabase", 3},
      {"inibase", 4},
      {"fkbase", 3},
      {"MU", 2},
      {"KL", 2},
      {"IN", 4},
      {"CH", 4},
      {"FF", 4},
      {"GE", 7},
      {"KO", 6},
      {"KK", 10},
      {"RS", 15}
    };

    public void deactDone(bool pos)
    {
    }

    /// <summary>
    /// MR and AG highlight each other, AG at level 2 and MR at level 0. Any other input leaves
    /// every view unhighlighted.
    /// </summary>
    public void HighlightByAttribute(string which)
    {

        string buddy = string.Empty;
        switch (which)
        {
            case "MR":
                buddy = "AG";
                break;
            case "AG":
                buddy = "MR";
                break;
        }
        foreach (AttributeView v in baseVals)
        {
            v.Highlight(v.dataID == buddy, buddy == "AG" ? 2 : 0);
        }
    }
}
