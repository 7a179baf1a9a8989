/*
 * Reads optional values from XML attributes, child elements and inner text as string, int, long or
 * float, falling back to a caller-given default when the source is missing or does not parse. The
 * numeric readers log a Unity warning on a parse failure unless dolog is false; a missing node or
 * attribute never logs. Float parsing uses the invariant culture, so a dot is the decimal
 * separator whatever the system locale.
 */
using System.Globalization;
using System.Xml;
using UnityEngine; //Debug.Log

public static class XmlTools {
    /// <summary>
    /// Returns the attribute's text, or def when the attribute is null.
    /// </summary>
    public static string tryGetAttribute(XmlAttribute x, string def = "") {
        if (x != null) {
            return x.Value;
        }
        return def;
    }

    public static int tryGetAttributeInt(XmlAttribute x, int defaultvalue = 0, bool dolog = true)
    {

        // An absent attribute comes back as the empty string, so it and an empty value both yield
        // defaultvalue without a warning.
        string inputvalue = tryGetAttribute(x);
        if (inputvalue == "")
        {
            return defaultvalue;
        }

        int result = defaultvalue;
        // TryParse sets result to 0 on failure, so the default must be restored; for example "12a"
        // with default 5 returns 5 and logs.
        if (!(int.TryParse(inputvalue, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + ": Not a valid number " + inputvalue);
        }

        return result;
    }
    public static float tryGetAttributeFloat(XmlAttribute x, float defaultvalue = 0.0f, bool dolog = true)
    {

        string inputvalue = tryGetAttribute(x);

        // The Float style allows a sign, decimal point and exponent, so "1.5e2" reads as 150,
        // while "1,5" fails and returns the default.
        NumberStyles import = NumberStyles.Float;
        CultureInfo culture = CultureInfo.InvariantCulture;

        if (inputvalue == "")
        {
            return defaultvalue;
        }

        float result = defaultvalue;
        if (!(float.TryParse(inputvalue, import, culture, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + ": Not a valid float number " + inputvalue);
        }
        return result;
    }

    public static int tryGetChildInt(XmlNode x, string name, int defaultvalue = 0, bool dolog = true) {
        if (x == null)
        {
            return defaultvalue;
        }

        // name is an XPath expression evaluated relative to x, and only the first match is used;
        // for example "hp" on a node holding <hp>7</hp> gives 7.
        XmlNode node = x.SelectSingleNode(name);
        if (node == null)
        {
            return defaultvalue;
        }

        // Unlike the attribute readers, empty text is not caught early, so an empty element
        // returns the default and logs. InnerText joins all descendant text.
        string inputvalue = node.InnerText;

        int result = defaultvalue;
        if (!(int.TryParse(inputvalue, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + "/" + name + ": Not a valid number " + inputvalue);
        }
        return result;
    }

    /// <summary>
    /// Same flow as tryGetChildInt, but with the 64-bit range for values beyond int.MaxValue.
    /// </summary>
    public static long tryGetChildLong(XmlNode x, string name, long defaultvalue = 0, bool dolog = true) {
        if (x == null)
        {
            return defaultvalue;
        }

        XmlNode node = x.SelectSingleNode(name);
        if (node == null)
        {
            return defaultvalue;
        }

        string inputvalue = node.InnerText;

        long result = defaultvalue;
        if (!(long.TryParse(inputvalue, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + "/" + name + ": Not a valid number " + inputvalue);
        }
        return result;
    }

    public static float tryGetChildFloat(XmlNode x, string name, float defaultvalue = 0.0f, bool dolog = true)
    {
        if (x == null)
        {
            return defaultvalue;
        }

        NumberStyles import = NumberStyles.Float;
        CultureInfo culture = CultureInfo.InvariantCulture;

        XmlNode node = x.SelectSingleNode(name);
        if (node == null)
        {
            return defaultvalue;
        }

        float result = defaultvalue;
        if (!(float.TryParse(node.InnerText, import, culture, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + "/" + name + ": Not a valid number " + node.InnerText);
        }
        return result;
    }

    public static int tryGetInnertextInt(XmlNode x, int defaultvalue = 0, bool dolog = true)
    {
        if (x == null)
        {
            return defaultvalue;
        }

        // x itself holds the number; surrounding whitespace is accepted by the default integer
        // style.
        int result = defaultvalue;
        if (!(int.TryParse(x.InnerText, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + " innertext: Not a valid int " + x.InnerText);
        }
        return result;
    }

    public static float tryGetInnertextFloat(XmlNode x, float defaultvalue = 0, bool dolog = true)
    {
        if (x == null)
        {
            return defaultvalue;
        }

        NumberStyles import = NumberStyles.Float;
        CultureInfo culture = CultureInfo.InvariantCulture;

        float result = defaultvalue;
        if (!(float.TryParse(x.InnerText, import, culture, out result)))
        {
            result = defaultvalue;
            if (dolog) Debug.LogWarning("Error reading " + x.Name + " innertext: Not a valid float " + x.InnerText);
        }
        return result;
    }

    /// <summary>
    /// Returns the first match's raw InnerText untrimmed; a present but empty element returns the
    /// empty string rather than defaultvalue.
    /// </summary>
    public static string tryGetChild(XmlNode x, string name, string defaultvalue = "", bool dolog = true) {
        if (x == null)
        {
            return defaultvalue;
        }

        XmlNode node = x.SelectSingleNode(name);
        if (node == null)
        {
            return defaultvalue;
        }
        return node.InnerText;
    }





}
