/*
 * Fills WonderDefinition.repo with wonders grouped in one list per god. The repository starts
 * empty at initialization, and each <wonder> replaces any earlier wonder with the same id before
 * it joins its god's list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Loads wonders.xml (&lt;wonders&gt; of &lt;wonder&gt;) into WonderDefinition.repo, listed by god.
    /// </summary>
    public class WonderDefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile { get { return "wonders.xml"; } }
        protected override string RootNode { get { return "wonders"; } }

        protected override void OnInitializeLoading()
        {
            WonderDefinition.repo = new Dictionary<string, List<WonderDefinition>>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            foreach (XmlNode n in root.SelectNodes("wonder"))
            {
                WonderDefinition w = new WonderDefinition(n);
                // Removing by id from every god's list lets a redefinition move a wonder to
                // another god. For example, id 7 first under x and later under y ends up only in
                // y's list, while x keeps an empty list that still counts at the final log.
                foreach (List<WonderDefinition> ol in WonderDefinition.repo.Values) ol.RemoveAll(o => o.id == w.id);
                List<WonderDefinition> l;
                // A god's list is created with that god's first wonder.
                if (!WonderDefinition.repo.TryGetValue(w.god, out l))
                    WonderDefinition.repo[w.god] = l = new List<WonderDefinition>();
                l.Add(w);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read Wonders of " + WonderDefinition.repo.Count + " Gods");
        }
    }
}
