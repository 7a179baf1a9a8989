/*
 * Fills DurableEffect.repo from durableeffects.xml. OnInitializeLoading puts in a fresh empty
 * dictionary. OnLoadIncremental turns each effect element under the root into a DurableEffectBase
 * and passes it to AddIncremental under its intname. OnFinalizeLoading logs how many entries the
 * repo holds.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Loads durableeffects.xml (&lt;effects&gt; of &lt;effect intname=""&gt;) into DurableEffect.repo.
    /// </summary>
    public class DurableEffectLoader : AbstractSettingsLoader
    {
        protected override string DataFile { get { return "durableeffects.xml"; } }
        protected override string RootNode { get { return "effects"; } }

        protected override void OnInitializeLoading()
        {
            // Entries from an earlier load go away with the old dictionary.
            DurableEffect.repo = new Dictionary<string, DurableEffectBase>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            foreach (XmlNode n in root.SelectNodes("effect"))
            {
                DurableEffectBase de = new DurableEffectBase(n);
                AddIncremental(DurableEffect.repo, de.intname, de, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + DurableEffect.repo.Count + " DurableEffects");
        }
    }
}
