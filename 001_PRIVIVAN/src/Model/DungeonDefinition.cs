/*
 * Loads dungeon blueprints from dungeon.xml into the static Dungeondefinition.repo, keyed by
 * intname. The loader overrides the hooks of AbstractSettingsLoader: OnInitializeLoading replaces
 * the repository, OnLoadIncremental parses each "dungeon" node under the root and passes it to
 * AddIncremental, and OnFinalizeLoading logs the count. Each Dungeondefinition reads its floors,
 * item sets, exit and script in load. Merge folds a partial definition into an existing one. repo
 * is null until initialization has run, so getDD must only be called after loading has started.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public class DungeondefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile {
            get { return "dungeon.xml"; }
        }

        protected override string RootNode {
            get { return "dungeons"; }
        }

        protected override void OnInitializeLoading()
        {
            // Creates a fresh repository, discarding the definitions from any earlier load.
            Dungeondefinition.repo = new Dictionary<string, Dungeondefinition>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
            var nodeList = root.SelectNodes("dungeon");
            foreach (XmlNode dn in nodeList)
            {
                var dd = new Dungeondefinition();
                dd.load(dn);
                // Stored under intname, so a dungeon node without that attribute lands under
                // "-unset-".
                AddIncremental(Dungeondefinition.repo, dd.intname, dd, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + Dungeondefinition.repo.Count + " dungeons");
        }
    }

    /// <summary>
    /// A DungeonDefinition is a blueprint to one dungeonmap, contiaining multiple levels and objects
    /// defined in dungeon.xml
    /// </summary>
    public class Dungeondefinition : IMergable<Dungeondefinition>
    {
        /// <summary>
        /// Shared repository filled by the loader; null until OnInitializeLoading runs.
        /// </summary>
        public static Dictionary<string, Dungeondefinition> repo;
        public string intname;
        public Dictionary<int, Dungeonlevel> level;               // levels (dlevel 0..n)
        public SerializableStringDictionary<ItemSet> itemset;
        public string script;
        public LocationState exitloc;
        public bool exitlocset;
        public string exitscript ="";
        
        public Dungeondefinition ( )
        {
            level = new Dictionary<int, Dungeonlevel>();
            intname = "";
            exitlocset = false;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing; repo itself must already exist.
        /// </summary>
        public static Dungeondefinition getDD ( string intname ) 
        {
            if ( repo.ContainsKey(intname)  ) {
                return repo[intname];
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// supports merging a partial dungeon definition into an existing one
        /// </summary>
        /// <param name="m"></param>
        public void Merge(Dungeondefinition m)
        {
            // The partial script is appended after a newline, so even an empty m.script adds a
            // line break.
            script += "\n" + m.script;
            // The exit target and exit script are replaced only when the partial definition
            // declared an exit element.
            if(m.exitlocset)
            {
                exitloc = m.exitloc;
                exitscript = m.exitscript;
            }
            foreach(var kv in m.itemset)
            {
                // An item set with the same id is overwritten by the partial definition; new ids
                // are added.
                itemset[kv.Key] = kv.Value;
            }
            // merge or set levels
            foreach(var kv in m.level )
            {
                // A level present on both sides is merged through Dungeonlevel.Merge; a level that
                // exists only in m is taken over as the same object.
                if(level.ContainsKey(kv.Key))
                {
                    level[kv.Key].Merge(kv.Value);
                } else
                {
                    level[kv.Key] = kv.Value;
                }
            }
        }

        /// <summary>
        /// Load a dungeon from xml file
        /// </summary>
        /// <param name="root"></param>
        public void load(XmlNode root)
        {
            // clear first
            level = new Dictionary<int, Dungeonlevel>();
            // Resets all loaded content so that load always starts from an empty definition.
            itemset = new SerializableStringDictionary<ItemSet>();
            script = "";
            exitloc = null;
            exitscript = "";

            // A missing intname attribute yields "-unset-".
            intname = XmlTools.tryGetAttribute(root.Attributes["intname"], "-unset-");

            // arenaclass
            string arenaClass = XmlTools.tryGetChild(root, "arenaclass", "stone");

            // floors  ( multiple data sections )
            var childNodesList = root.SelectNodes("floor");
            // Each floor node becomes a Dungeonlevel built with the arena class from the
            // arenaclass child, default "stone". The first floor with a given level number wins;
            // later duplicates are only logged.
            foreach (XmlNode childNode in childNodesList)
            {
                Dungeonlevel dl = new Dungeonlevel(childNode, arenaClass);
                if (!level.ContainsKey(dl.level))
                    level.Add(dl.level, dl);
                else
                    Debug.LogWarning("Duplicate Dungeon Levelid " + dl.level + ", ignoring");
            }

            // and the itemsets
            itemset = new SerializableStringDictionary<ItemSet>();
            // Each itemset is read before its id is checked. Sets without an id, or with an id
            // already seen, are logged as errors and skipped, so the first of duplicate ids is
            // kept.
            var isets = root.SelectNodes("itemsets/itemset");
            foreach (XmlNode iset in isets)
            {
                var e = new ItemSet();
                e.read(iset, 1);
                string itemname = XmlTools.tryGetAttribute(iset.Attributes["id"], "--none--");
                if (itemname == "--none--")
                {
                    Debug.LogError("Error Reading Itemsets, id missing on iset " + iset);
                    continue;
                }
                if (itemset.ContainsKey(itemname))
                {
                    Debug.LogError("Error Reading Itemsets, id " + itemname + " is already in the list");
                    continue;
                }
                itemset.Add(itemname, e);
            }
            // read dungeon exit location
            exitloc = new LocationState();
            // exitlocset becomes true only when an exit element exists.
            XmlNode xn = root.SelectSingleNode("exit");
            if(xn != null ) {
                exitlocset = true;
            }
            exitloc.dungeon = XmlTools.tryGetChild(xn, "dungeon", "map");
            // A dungeon value of "script" makes the exit run exitscript instead of moving to
            // coordinates; "map" is the fallback value.
            if (exitloc.dungeon == "script")
            {
                exitscript = XmlTools.tryGetChild(xn, "script", "");
            }

            else
            {
                if (xn != null)
                {
                    // Coordinates come from the x, y and z children of coords, each defaulting to
                    // 0; rot is read directly under exit.
                    var xs = xn.SelectSingleNode("coords");
                    exitloc.coords = new Vector3(
                    XmlTools.tryGetChildFloat(xs, "x", 0),
                    XmlTools.tryGetChildFloat(xs, "y", 0),
                    XmlTools.tryGetChildFloat(xs, "z", 0));
                    exitloc.rotation = XmlTools.tryGetChildInt(xn, "rot", 0);
                }
            }

            // The dungeon's own script child, empty if absent.
            script = XmlTools.tryGetChild(root, "script", "");
        }


    }
}
