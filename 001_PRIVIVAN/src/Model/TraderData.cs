/*
 * Loads trader definitions from XML into two static tables and gives each trader its stock, fields
 * and sale-price rules. The market table is keyed by trader type and is filled from the
 * "market_all" town node. The townTraderData table is keyed by town name and holds traders by id.
 * OnInitializeLoading replaces both tables, so it has to run before the OnLoadIncremental calls
 * that add to them. A TraderData records which XML attributes were present, so that Merge
 * overwrites only those fields. getMarket hands out copies, so callers can change stock without
 * touching the loaded data.
 */
using PRIVIVAN.Model;
using System.Collections.Generic;
using System.Xml;
using Crafty.DSA.Locale;
using System;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Loads the sortiments.xml file and provides and manages trader data.
	/// </summary>
	public class TraderDataLoader : AbstractSettingsLoader {
		protected override string DataFile { get { return "sortiments.xml"; } }
		protected override string RootNode { get { return "sortiments"; } }

		protected override void OnInitializeLoading() {
			TraderData.market = new SerializableStringDictionary<TraderData>();
			TraderData.townTraderData = new SerializableStringDictionary<TownTraderData>();
		}
		protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
			
			// The market traders are found by the id attribute and stored under their type, with
			// town "market_all" and id 0, so getMarket can look them up by type token.
			XmlNode marketAll = root.SelectSingleNode("town[@id=\"market_all\"]");
			if (marketAll != null) {
				XmlNodeList traderNodes = marketAll.SelectNodes("trader");
				foreach (XmlNode tnode in traderNodes) {
					var t = new TraderData(tnode, "market_all", 0);
					AddIncremental(TraderData.market, t.type, t, contentType, fullFilePath);
				}
			}

			// This selects every town node, which also includes the market_all node; the name
			// check below skips any node that has no name attribute.
			XmlNodeList townNodes = root.SelectNodes("town");

			foreach (XmlNode townNode in townNodes) {
				string curTown = XmlTools.tryGetAttribute(townNode.Attributes["name"], "");
				if (string.IsNullOrEmpty(curTown)) {
					LogString.AppendLine("Skipping node from townNodes because name == null or empty. Most likely the market_all node.");
					continue;
				}
				// A town entry is created only the first time its name appears, so traders from
				// later incremental files are added into the same TownTraderData.
				if (!TraderData.townTraderData.ContainsKey(curTown)) {
					if (contentType != ContentType.Core)
						LogString.AppendLine("Adding new town '" + curTown + "' to trader data.");
					TraderData.townTraderData.Add(curTown, new TownTraderData());
				}
				var td = TraderData.townTraderData[curTown];
				XmlNodeList traderNodes = townNode.SelectNodes("trader");

				foreach (XmlNode tnode in traderNodes) {
					// Within a town, traders are keyed by this id, and a missing id falls back to
					// 0.
					int id = XmlTools.tryGetAttributeInt(tnode.Attributes["id"], 0, true);
					var t = new TraderData(tnode, curTown, id);
					AddIncremental(td.TraderData, id, t, contentType, fullFilePath);
				}
			}
		}
	}

	public class TownTraderData {

        public Dictionary<int, TraderData> TraderData { get; set; }

        public TownTraderData() { 
            TraderData = new Dictionary<int,TraderData>();
        }
	}

	public class TraderData : IMergable<TraderData>
    {
		public static SerializableStringDictionary<TraderData> market;
		public static SerializableStringDictionary<TownTraderData> townTraderData;

        /// <summary>
        /// Any trigger other than the weapons and herbs marketplaces maps to the "gemischt" market.
        /// The copy constructor gives the caller its own ItemSet and an empty foreign-price cache.
        /// </summary>
        public static TraderData getMarket(TriggerType which) {
            string token = "gemischt";
            switch (which)
            {
                case TriggerType.marktplatz_waffen:
                       token = "waffen";
                       break;

                case TriggerType.marktplatz_kraeuter:
                       token = "kraeuter";
                       break;
            }
            return new TraderData(market[token]);
        }

        public bool female { get; private set; }

        private int _id;
        private string _town;

        public string type { get; private set; }
        public string avatar { get; private set; }
        public string race { get; private set; }
        public string name
        {
            get
            {
                // The localization key is town and id joined by an underscore, for example town
                // "market_all" with id 0 gives "market_all_0". When there is no match, the name
                // falls back to a generic label chosen by trader type.
                string fullTownString = _town + "_" + _id;
                var localization = LanveLio.instance;
                string gottenValue = localization.Get(fullTownString);
                if (gottenValue != fullTownString) //We got a value, so no match on fallback, key instead
                {
                    return gottenValue;
                }

                switch (type)
                {
                    case "kraeuter":
                        return localization.Get("text_bldtype_marketherbs");
                    case "waffen":
                        return localization.Get("text_bldtype_marketweapons");
                    default:
                        return localization.Get("text_bldtype_marketmixed");
                }
            }
        }
        /// <summary>
        /// The default of 0.33 also applies when the sellmult attribute is absent.
        /// </summary>
        public float sellmultiplier = 0.33f;
        public ItemSet items;
        /// <summary>
        /// Flags in attribute order fem, type, sellmult, avatar, race; Merge reads indices 0 to 4
        /// in the same order.
        /// </summary>
        private bool[] valsSet;

        /// <summary>
        /// Holds the randomly rolled foreign sale factor per item id, so one trader instance keeps
        /// quoting the same factor for an item.
        /// </summary>
        Dictionary<int, float> foreignSalePrice;

        public TraderData(XmlNode tr, string town, int id)
        {
			_town = town;
			_id = id;
            items = new ItemSet();
            female = XmlTools.tryGetAttribute(tr.Attributes["fem"], "false") == "true";
            type = XmlTools.tryGetAttribute(tr.Attributes["type"], "gemischt");
            sellmultiplier = XmlTools.tryGetAttributeFloat(tr.Attributes["sellmult"], 0.33f, true);
            avatar = XmlTools.tryGetAttribute(tr.Attributes["avatar"], "");
            race = XmlTools.tryGetAttribute(tr.Attributes["race"], "human");
			valsSet = new bool[] { (tr.Attributes["fem"] != null),
				(tr.Attributes["type"] != null),
				(tr.Attributes["sellmult"] != null),
				(tr.Attributes["avatar"] != null),
				(tr.Attributes["race"] != null) };
            foreignSalePrice = new Dictionary<int, float>();
            // Reads the trader's "item" child nodes as stock; an item without a count attribute
            // gets count 1.
            items.read(tr);
        }

        /// <summary>
        /// Initializes a copy of the given trader data.
        /// This can be used if the data contained in the trader is used to modify it. In this way, the original
        /// data in the trader stays unmodified.
        /// </summary>
        /// <param name="src"></param>
        public TraderData(TraderData src)
        {
            _town = src._town;
            _id = src._id;
            female = src.female;
            type = src.type;
            avatar = src.avatar;
            race = src.race;
            sellmultiplier = src.sellmultiplier;
            // All flags are set, so merging this copy into another trader overwrites all five
            // fields.
            valsSet = new bool[] { true, true, true, true, true };
            items = new ItemSet(src.items);
            foreignSalePrice = new Dictionary<int, float>();
        }

        public TraderData() {
            _town = "map";
            _id = -999;
            female = false;
            type = "traveltrader";
            // No flags are set, so merging this trader into another changes only the items.
            valsSet = new bool[] { false, false, false, false, false };
            items = new ItemSet();
            foreignSalePrice = new Dictionary<int, float>();
        }

        /// <summary>
        /// Fields are overwritten only where m's XML set them. ItemSet.Merge replaces an entry with
        /// a matching item id by m's entry object and appends the rest.
        /// </summary>
        public void Merge(TraderData m)
        {
			if (m.valsSet[0])
				female = m.female;
			if (m.valsSet[1])
				type = m.type;
			if (m.valsSet[2])
				sellmultiplier = m.sellmultiplier;
			if (m.valsSet[3])
				avatar = m.avatar;
			if (m.valsSet[4])
				race = m.race;
			items.Merge (m.items);
        }

        /// <summary>
        /// The checks run in this order: stock items first, then items native to the trader's type,
        /// then a cached foreign factor. Only after that is a new factor rolled. For example, a
        /// herb offered to a "waffen" trader that does not stock it gets a random value between the
        /// foreign minimum and maximum, and that value is then reused.
        /// </summary>
        public float GetSalePricePercent(Item item)
        {
            float modifier = 1f;
            if (IsStockItem(item))
            {
                modifier = GlobalSettings.trader.salePriceStock;
            }
            else if (IsNativeItem(item))
            {
                modifier = GlobalSettings.trader.salePriceNative;
            }
            else if (foreignSalePrice.ContainsKey(item.itemid))
            {
                modifier = foreignSalePrice[item.itemid];
            }
            else
            {
                modifier = UnityEngine.Random.Range(GlobalSettings.trader.salePriceForeignMin, GlobalSettings.trader.salePriceForeignMax);
                UnityEngine.Debug.Log("Saleprice multiplier for Item " + item + " will be " + modifier);
                foreignSalePrice.Add(item.itemid, modifier);
            }
            return modifier;
        }

        /// <summary>
        /// Is the given item a stock item for this trader?
        /// Stock items are those explicitly defined in the xml file.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsStockItem(Item item)
        {
            return items.ContainsItem(item);
        }

        /// <summary>
        /// Is the given item a native one. A native item is not explicitly defined as a stock item
        /// but logically matches the type of the trader (kraeuter or waffen).
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsNativeItem(Item item)
        {
            // Nativeness is judged by the item's base definition type, not by its id.
            List<ItemType> nativeTypes = GetNativeItemTypes();
            ItemType type = item.baseitem.itemtype;
            return nativeTypes.Contains(type);
        }

        private List<ItemType> GetNativeItemTypes()
        {
            List<ItemType> list = new List<ItemType>();
            switch (type)
            {
                case "kraeuter":
                    list = new List<ItemType> { ItemType.Herb, ItemType.Ingredient, ItemType.Poison, ItemType.Potion };
                    break;

                case "waffen":
                    list = new List<ItemType> { ItemType.Ammo, ItemType.Armor, ItemType.Weapon };
                    break;

                // This branch covers "gemischt" as well as any other type string, including
                // "traveltrader".
                default: //gemischt
                    list = new List<ItemType> { ItemType.General, ItemType.Equippable, ItemType.Tool, ItemType.Document, ItemType.Jewelry };
                    break;
            }
            return list;
        }
    }
}
