using System.Collections.Generic;
using System.Xml;
using PRIVIVAN.Model;

/// <summary>
/// An asset bundle of a content folder: &lt;assetbundle file=""&gt; listing its &lt;scene&gt;
/// and &lt;asset&gt; names.
/// </summary>
public class AssetBundleInfo
{
	public string BundleFileName;
	private List<string> scenes = new List<string>();
	private List<string> assets = new List<string>();

	public AssetBundleInfo(XmlNode node)
	{
		BundleFileName = XmlTools.tryGetAttribute(node.Attributes["file"], "");
		foreach (XmlNode n in node.SelectNodes("scene"))
			scenes.Add(n.InnerText.Trim());
		foreach (XmlNode n in node.SelectNodes("asset"))
			assets.Add(n.InnerText.Trim());
	}

	public bool ContainsAsset(string name, AssetType type)
	{
		return (type == AssetType.Scene ? scenes : assets).Contains(name);
	}
}
