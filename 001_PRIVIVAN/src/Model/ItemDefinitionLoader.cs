/*
 * Fills ItemDefinition.repo from items.xml. The repo is first replaced by an empty one. Each item
 * element then gets a definition class chosen by its children, loads itself, and goes to
 * AddIncremental under its id. The last step logs the count.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Loads items.xml (&lt;items&gt; of &lt;item&gt;) into ItemDefinition.repo; an item with a
    /// &lt;weapon&gt; or &lt;armor&gt; child becomes a WeaponDefinition or ArmorDefinition.
    /// </summary>
    public class ItemDefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile { get { return "items.xml"; } }
        protected override string RootNode { get { return "items"; } }

        protected override void OnInitializeLoading()
        {
            ItemDefinition.repo = new Dictionary<int, ItemDefinition>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            foreach (XmlNode n in root.SelectNodes("item"))
            {
                // The weapon child is tested first, so an item with both a weapon and an armor
                // child becomes a WeaponDefinition.
                ItemDefinition d = n.SelectSingleNode("weapon") != null ? new WeaponDefinition()
                    : n.SelectSingleNode("armor") != null ? new ArmorDefinition() : new ItemDefinition();
                d.load(n);
                // The key uses the same id attribute and -1 default that load stores as the
                // definition's own id.
                AddIncremental(ItemDefinition.repo, XmlTools.tryGetAttributeInt(n.Attributes["id"], -1, true), d, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + ItemDefinition.repo.Count + " Items");
        }
    }
}
