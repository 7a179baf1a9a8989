/*
 * Reads a content folder's description node into plain fields and lists. LoadFromNode takes the
 * root's loadorder and settings attributes, gathers the trimmed text of each repeated child
 * element into its own list, and builds one AssetBundleInfo per assetbundle child.
 */
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN.Model;

/// <summary>
/// What a DLC or user mod folder brings, read from its contentinfo.xml:
/// &lt;contentinfo loadorder="" settings="combined file"&gt; with &lt;singlefile&gt;,
/// &lt;charimage&gt;, &lt;itemimage&gt;, &lt;imagedir&gt; and &lt;assetbundle&gt; children.
/// </summary>
public class ContentInfo
{
	/// <summary>
	/// LoadFromNode sets neither this nor ContentType; both keep whatever a caller assigns.
	/// </summary>
	public string ContentFolder { get; set; }
	public ContentType ContentType { get; set; }
	public int LoadOrder { get; set; }
	public string CombinedSettingsFileName { get; set; }
	public List<string> SingleFile = new List<string>();
	public List<string> CharImage = new List<string>();
	public List<string> ItemImage = new List<string>();
	public List<string> ImageDir = new List<string>();
	public List<AssetBundleInfo> AssetBundleInfos = new List<AssetBundleInfo>();

	public void LoadFromNode(XmlNode root)
	{
		// A missing loadorder gives 0, and a missing settings attribute gives an empty name.
		LoadOrder = XmlTools.tryGetAttributeInt(root.Attributes["loadorder"], 0);
		CombinedSettingsFileName = XmlTools.tryGetAttribute(root.Attributes["settings"], "");
		// These lists are only appended to, so loading a second node adds its entries after the
		// first node's, duplicates included.
		AddTexts(root, "singlefile", SingleFile);
		AddTexts(root, "charimage", CharImage);
		AddTexts(root, "itemimage", ItemImage);
		AddTexts(root, "imagedir", ImageDir);
		foreach (XmlNode n in root.SelectNodes("assetbundle"))
		{
			AssetBundleInfos.Add(new AssetBundleInfo(n));
		}
	}

	private static void AddTexts(XmlNode root, string name, List<string> list)
	{
		foreach (XmlNode n in root.SelectNodes(name))
		{
			list.Add(n.InnerText.Trim());
		}
	}

	public override string ToString()
	{
		return "load order " + LoadOrder + ", settings '" + CombinedSettingsFileName + "', " + AssetBundleInfos.Count + " asset bundles";
	}
}
