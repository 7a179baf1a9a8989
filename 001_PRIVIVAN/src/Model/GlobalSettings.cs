/*
 * Holds the game's global configuration read from XML and works out file-system locations for core
 * data, DLC, user mods and per-user folders. GlobalSettings keeps one static slot per settings
 * section. Each nested section class derives from AbstractLoadableFromNode and fills itself in
 * LoadFromNode by passing a fallback value to each XmlTools call. Many sections set defaults in
 * their constructor and pass the current value as that fallback, so values from the constructor or
 * an earlier load carry over where XmlTools falls back. Other sections rebuild their collections
 * on every load, and the magic, alchemy, town, companion and opening-day data merge by id into
 * dictionaries kept across loads. The path getters join the cached Application.dataPath with
 * folderDelimiter, and the personal-folder getters create their directory when they are read.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Debug = UnityEngine.Debug;
namespace PRIVIVAN.Model
{
    /// <summary>
    /// Static container for the settings sections. The section fields are only declared here, so
    /// each one reads null until something assigns it; the nested section types are reached as
    /// GlobalSettings.HostelSettings and so on.
    /// </summary>
    public class GlobalSettings
    {
        /// <summary>
        /// Separator used by every path builder in this class and by the slash normalisation in
        /// GetPersonalPath. It is "/" unless the static constructor switches it to a backslash.
        /// </summary>
        public static string folderDelimiter = "/";

        /// <summary>
        /// A value of -1 means "not computed yet" for the three tip-count caches. If findLastKeyId
        /// itself returns -1 because no key exists, the cache stays at -1 and the lookup runs again
        /// on the next read.
        /// </summary>
        private static int twaffmax = -1;
        private static int tkraeutermax = -1;
        private static int tgemischtmax = -1;
        /// <summary>
        /// One instance per settings section; each is filled by its own LoadFromNode from the
        /// matching XML node.
        /// </summary>
        public static HostelSettings hostel;
        public static TraderSettings trader;
        public static BlacksmithSettings blacksmith;
        public static HealerSettings healer;
        public static TavernSettings tavern;
        public static HarborSettings harbor;
        public static TravelSettings travel;
        public static GodGift godgift;
        public static CharacterSettings charset;
        public static CampSettings camp;
        public static HelpSettings help;
        public static SystemSettings sys;
        public static MagicSettings magic;
        public static AlchemySettings alchemy;
        public static TownSettings town;
        public static BattleSettings battle;
        public static CompanionSettings comp;
        public static OpeningHours openingHours;
        public static OpeningDays openingDays;
        public static TimeSettings time;
        public static string languagePrefsKey = "chosenlanguage";

        /// <summary>
        /// Runs once, before the first use of any static member of the class, so folderDelimiter is
        /// already settled when the path getters run.
        /// </summary>
        static GlobalSettings() {
            if (Application.platform == RuntimePlatform.XBOX360) folderDelimiter = "\\";
        }
        /// <summary>
        /// Probes prefix+0, prefix+1, … against LanveLio.instance until a key is missing and
        /// returns the last index that existed. With tipswaffen_0 to tipswaffen_4 present, ix stops
        /// at 5 and 4 is returned. If prefix+0 is missing the result is -1, and a gap stops the
        /// scan: with _0, _1 and _3 present the result is 1.
        /// </summary>
        private static int findLastKeyId(string prefix) {
            int ix = 0;
            while (LanveLio.instance.KeyExists(prefix+ix)) ix++;
            return ix-1; // max ++ produced 1 key overhead
        }
        /// <summary>
        /// Highest existing tipswaffen_ index, not a count; the number of tips is this value plus
        /// one. The probe runs once and is then served from twaffmax.
        /// </summary>
        public static int tipsWaffenMax {
            get {
                if (twaffmax == -1) twaffmax = findLastKeyId("tipswaffen_");
                return twaffmax;
            }
        }
        /// <summary>
        /// Same lazy probe as tipsWaffenMax, using the tipskraeuter_ prefix and the tkraeutermax
        /// cache.
        /// </summary>
        public static int tipsKraeuterMax {
            get {
                if (tkraeutermax == -1) tkraeutermax = findLastKeyId("tipskraeuter_");
                return tkraeutermax;
            }
        }
        /// <summary>
        /// Same lazy probe, using the tipsgemischt_ prefix and the tgemischtmax cache.
        /// </summary>
        public static int tipsGemischtMax {
            get {
                if (tgemischtmax == -1) tgemischtmax = findLastKeyId("tipsgemischt_");
                return tgemischtmax;
            }
        }
        /// <summary>
        /// An empty string marks each cache as unfilled; cdp and datadircase fill them on first
        /// read.
        /// </summary>
        private static string _cacheddatapath = "";
        private static string _cacheddircase = "";
        
        /// <summary>
        /// Reads Application.dataPath once and reuses it. If dataPath itself came back empty, the
        /// cache would stay empty and be re-read on every access.
        /// </summary>
        private static string cdp {
            get {
                if (_cacheddatapath == "") {
                    _cacheddatapath = Application.dataPath;
                }

                return _cacheddatapath;
            }
        }
        
        /// <summary>
        /// Always resolves to "Data", the subfolder below dataPath that holds core content,
        /// character images and DLC.
        /// </summary>
        private static string datadircase {
            get{
                if (_cacheddircase == "") {
                    _cacheddircase = "Data";
                }
                return _cacheddircase;
            }
        }
        
        /// <summary>
        /// Starts with the Core path, so any ContentType value not handled in the switch also gets
        /// dataPath/Data/. With "/" as the delimiter, Core gives "&lt;dataPath&gt;/Data/" and DLC
        /// gives "&lt;dataPath&gt;/Data/dlc/"; every result ends with a separator so callers can
        /// append file names directly.
        /// </summary>
        public static string GetDataPath(ContentType settingsType = ContentType.Core) {
            string ret = cdp + folderDelimiter + datadircase + folderDelimiter;
            switch (settingsType) {
                case ContentType.Core:
                    ret = cdp + folderDelimiter + datadircase + folderDelimiter;
                    break;
                case ContentType.DLC:
                    ret = cdp + folderDelimiter + datadircase + folderDelimiter+"dlc"+folderDelimiter;
                    // On the macOS player the DLC folder may sit two levels above dataPath under
                    // melretra_Data; it is used only when that directory exists, and this path
                    // always uses "/".
                    if (Application.platform == RuntimePlatform.OSXPlayer && Directory.Exists(cdp+"/../../melretra_Data/Data/dlc/")) // make it work with staggeringly wrong dir structure from steam
                        ret = cdp + "/../../melretra_Data/Data/dlc/";
                    break;
                // User mods live in the per-user folder, not under dataPath; going through
                // GetPersonalPath also creates the usermods directory if it is missing.
                case ContentType.Usermod:
                    ret = GetPersonalPath("usermods");
                    break;
            }
            return ret;
        }
        
        /// <summary>
        /// Every read calls GetPersonalPath, which touches the file system and may create the save
        /// folder, so callers in tight loops should keep the result.
        /// </summary>
        public static string SavegamePath {
            get {
                return GetPersonalPath("save");
            }
        }

        /// <summary>
        /// Per-user character folder, created on demand like the other personal paths.
        /// </summary>
        public static string CharacterPath {
            get {
                return GetPersonalPath("character");
            }
        }

        /// <summary>
        /// Per-user screenshot folder, created on demand.
        /// </summary>
        public static string ScreenshotPath {
            get {
                return GetPersonalPath("screenshot");
            }
        }
        
        /// <summary>
        /// Per-user folder for custom character images; the bundled ones come from CharImagePath
        /// under dataPath instead.
        /// </summary>
        public static string CharImageCustomPath {
            get {
                return GetPersonalPath("charimage");
            }
        }

        /// <summary>
        /// Per-user folder for the console log, created on demand.
        /// </summary>
        public static string ConsoleLogPath {
            get {
                return GetPersonalPath("consolelog");
            }
        }
        
        /// <summary>
        /// An empty subfolder skips the append in GetPersonalPath, so this is the base game folder
        /// inside Documents, with a trailing separator.
        /// </summary>
        public static string PersonalPathBase {
            get{
                return GetPersonalPath("");
            }
        }
        
        /// <summary>
        /// Builds "&lt;Documents&gt;/&lt;game folder&gt;/&lt;subfolder&gt;/" from
        /// Environment.SpecialFolder.MyDocuments, creates the directory when it is missing, and
        /// then rewrites every separator to folderDelimiter. For subfolder "save" with "/", the
        /// result is "&lt;Documents&gt;/BladeofDestiny/save/", with any backslashes from
        /// GetFolderPath turned into forward slashes.
        /// </summary>
        private static string GetPersonalPath(string subfolder) {
            string mydocs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)+folderDelimiter+"BladeofDestiny"+folderDelimiter;
            if (!string.IsNullOrEmpty(subfolder))
                mydocs += subfolder+folderDelimiter;
            // The directory is created before the separators are normalised;
            // Directory.CreateDirectory also creates any missing parent folders, so the base
            // folder appears on the first call for any subfolder.
            if (!Directory.Exists(mydocs))
                Directory.CreateDirectory(mydocs);
            // Environment.GetFolderPath can return backslashes on Windows while the delimiter is
            // "/", so the whole string is unified to one separator before it is returned.
            if (folderDelimiter == "/") {
                mydocs = mydocs.Replace('\\','/');
            } else if (folderDelimiter == "\\") {
                mydocs = mydocs.Replace('/','\\');
            }
            return mydocs;
        }
        /// <summary>
        /// Bundled character images under dataPath/Data/charimg/. Unlike the personal paths, this
        /// getter does not create the folder.
        /// </summary>
        public static string CharImagePath {
            get {
                return cdp+folderDelimiter+datadircase+folderDelimiter+"charimg"+folderDelimiter;
            }
        }

        /// <summary>
        /// A "saves" folder directly under dataPath, beside the Data folder rather than inside it;
        /// it is created if missing, and the path ends with a separator.
        /// </summary>
        public static string SteamCloudPath {
            get {
                string cip = cdp + folderDelimiter + "saves" + folderDelimiter;
                if (!Directory.Exists(cip))
                    Directory.CreateDirectory(cip);
                return cip;
            }
        }
    /// <summary>
    /// Meal prices and room multipliers keyed by a quality number, plus the room list. LoadFromNode
    /// replaces every collection, so a second load discards the earlier data.
    /// </summary>
    public class HostelSettings : AbstractLoadableFromNode {

            public List<Room> rooms;
            /// <summary>
            /// Number of quality multipliers loaded; it falls back to 1 before the first load, when
            /// roomQualityMult is still null.
            /// </summary>
            public int qualityCount { get {
                if (roomQualityMult != null)
                    return roomQualityMult.Count;
                else
                    return 1;
                } }

            /// <summary>
            /// Read from the moodmult element with a fallback of 0, since this class has no
            /// constructor defaults.
            /// </summary>
            public float moodmult { get; private set; }
            public Dictionary<int,int> mealCost { get; private set; }
            public Dictionary<int,float> roomQualityMult { get; private set; }

            /// <summary>
            /// For both dictionaries, an entry whose quality attribute is missing or 0 is skipped,
            /// and for a repeated quality the first entry wins.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                moodmult = XmlTools.tryGetChildFloat(x, "moodmult", 0f);
                mealCost = new Dictionary<int, int>();
                roomQualityMult = new Dictionary<int, float>();
                rooms = new List<Room>();
                // Each cost element gives one meal price: <cost quality="2">15</cost> becomes
                // mealCost[2] = 15.
                XmlNodeList nl = x.SelectNodes("mealcost/cost");
                foreach (XmlNode xn in nl) {
                    int quality = XmlTools.tryGetAttributeInt(xn.Attributes["quality"], 0);
                    int cost = XmlTools.tryGetInnertextInt(xn, 0);
                    if (quality != 0 && !mealCost.ContainsKey(quality)) {
                        mealCost.Add(quality, cost);
                    }
                }
                // Same pattern for room multipliers: the inner text is a float multiplier, applied
                // to each room's base price by roomCosts and getRoomCost.
                nl = x.SelectNodes("roomqualitymult/cost");
                foreach (XmlNode xn in nl) {
                    int quality = XmlTools.tryGetAttributeInt(xn.Attributes["quality"], 0);
                    float mult = XmlTools.tryGetInnertextFloat(xn,0f);
                    if (quality != 0 && !roomQualityMult.ContainsKey(quality)) {
                        roomQualityMult.Add(quality, mult);
                    }
                }
                // List order matters: getRoomCost indexes rooms by position, and roomChoices and
                // roomCosts return arrays in this same order, so the UI index and the cost index
                // match.
                nl = x.SelectNodes("rooms/room");
                foreach (XmlNode xn in nl) {
                    rooms.Add(new Room(xn));
                }
            }

            /// <summary>
            /// Uses the dictionary indexer, so a quality that was not loaded throws
            /// KeyNotFoundException instead of returning a default price.
            /// </summary>
            public int getMealCost(int quality) {
                return mealCost[quality];
            }
            
            /// <summary>
            /// Returns one entry per room, each caption passed through LanveLio.Loca, in list
            /// order; it is empty before any room is loaded.
            /// </summary>
            public string[] roomChoices() {
                List<string> ret = new List<string>();
                foreach (Room r in rooms) {
                    ret.Add(LanveLio.Loca(r.cap));
                }
                return ret.ToArray();
            }
            
            /// <summary>
            /// The price for each room is price × roomQualityMult[quality] × addmultiplier, rounded
            /// with Mathf.RoundToInt and formatted through LanveLio.instance.Get with the key
            /// text_roomcost. With price 5, multiplier 1.5 and addmultiplier 1, 7.5 rounds to 8,
            /// because Unity rounds halves to the even integer. An unknown quality throws
            /// KeyNotFoundException.
            /// </summary>
            public string[] roomCosts(int quality, float addmultiplier=1f) {
                float mult = roomQualityMult[quality]*addmultiplier;
                List<string> ret = new List<string>();
                LanveLio l = LanveLio.instance;
                foreach (Room r in rooms) {
                    ret.Add(l.Get("text_roomcost",l.GetPrice(Mathf.RoundToInt(r.price*mult),true)));
                }
                return ret.ToArray();
            }
            
            /// <summary>
            /// Uses the same formula and rounding as roomCosts, so the charged amount matches the
            /// displayed one. An id outside the rooms list throws ArgumentOutOfRangeException.
            /// </summary>
            public int getRoomCost(int id, int quality, float addmultiplier=1f) {
                float mult = roomQualityMult[quality]*addmultiplier;
                return Mathf.RoundToInt(rooms[id].price*mult);
            }

            /// <summary>
            /// Immutable room description built from one rooms/room element; the modifiers fall
            /// back to 0 and the per-person price to 3.
            /// </summary>
            public class Room {
                public string cap { get; private set; }
                public int price { get; private set; }
                public int regen { get; private set; }
                public int talent { get; private set; }
                public int magic { get; private set; }
                public string campscene { get; private set; }

                public Room(XmlNode x) {
                    cap = XmlTools.tryGetChild(x, "cap", "room");
                    price = XmlTools.tryGetChildInt(x, "pricepp", 3);
                    regen = XmlTools.tryGetChildInt(x, "regenmod", 0);
                    talent = XmlTools.tryGetChildInt(x, "talentmod", 0);
                    magic = XmlTools.tryGetChildInt(x, "magicmod", 0);
                    // Scene numbers 1 to 3 map to rest_room1, rest_room2 and rest_room3; any other
                    // value, including a missing element read as 1, ends up as rest_room1.
                    int s = XmlTools.tryGetChildInt(x, "scene", 1);
                    if (s>=1 && s<=3) 
                        campscene = "rest_room"+s;
                    else
                        campscene = "rest_room1";
                }
            }
        }
        
        /// <summary>
        /// Barter, price and ban tuning for traders. The constructor sets defaults, and
        /// LoadFromNode passes each current value as the fallback, so repeated loads layer on top
        /// of each other.
        /// </summary>
        public class TraderSettings : AbstractLoadableFromNode {
            public int noBarterMin { get; private set; }
            public int noBarterMod { get; private set; }
            public int riseBarterMod { get; private set; }
            public int critfailBarterMod { get; private set; }
            public int maxBarterRetry { get; private set; }
            public int maxBarterRetryMod { get; private set; }
            public int maxBarterMod { get; private set; }
            public int succBarterMod { get; private set; }
            public int bonusBuyMod { get; private set; }
            public float bonusBuyTimeInterval { get; private set; }
            public float marketPriceMin { get; private set; }
            public float marketPriceMax { get; private set; }
            public int banMoodThreshold { get; private set; }
            public float banDuration { get; private set; }
            public float salePriceStock { get; private set; }
            public float salePriceNative { get; private set; }
            public float salePriceForeignMin { get; private set; }
            public float salePriceForeignMax { get; private set; }
            /// <summary>
            /// Default values used until LoadFromNode supplies the matching element.
            /// </summary>
            public TraderSettings() {
                noBarterMin = 0;
                noBarterMod = -1;
                riseBarterMod = 1;
                critfailBarterMod = 2;
                maxBarterMod = 1;
                maxBarterRetry = 3;
                maxBarterRetryMod = 1;
                succBarterMod = 1;
                bonusBuyMod = -1;
                banMoodThreshold = 8;
                banDuration = 6;
                bonusBuyTimeInterval = 1f;
                marketPriceMin = 5;
                marketPriceMax = 3;
                salePriceStock = 1f;
                salePriceNative = 1f;
                salePriceForeignMin = 1f;
                salePriceForeignMax = 1f;
            }

            /// <summary>
            /// Every field is read with its current value as fallback, so a node only needs the
            /// elements it means to change.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                noBarterMin = XmlTools.tryGetChildInt(x, "nobartermin", noBarterMin);
                noBarterMod = XmlTools.tryGetChildInt(x, "nobartermod", noBarterMod);
                riseBarterMod = XmlTools.tryGetChildInt(x, "risebartermod", riseBarterMod);
                critfailBarterMod = XmlTools.tryGetChildInt(x, "critfailbartermod", critfailBarterMod);
                maxBarterMod = XmlTools.tryGetChildInt(x, "maxbartermod", maxBarterMod);
                maxBarterRetry = XmlTools.tryGetChildInt(x, "maxbarterretry", maxBarterRetry);
                maxBarterRetryMod = XmlTools.tryGetChildInt(x, "maxbarterretrymod", maxBarterRetryMod);
                succBarterMod = XmlTools.tryGetChildInt(x, "succbartermod", succBarterMod);
                bonusBuyMod = XmlTools.tryGetChildInt(x, "bonusbuymod", bonusBuyMod);
                banMoodThreshold = XmlTools.tryGetChildInt(x,"banmoodthreshold", banMoodThreshold);
                banDuration = XmlTools.tryGetChildFloat(x,"banduration", banDuration);
                bonusBuyTimeInterval = XmlTools.tryGetChildFloat(x, "bonusbuytimeinterval", bonusBuyTimeInterval);
                marketPriceMin = XmlTools.tryGetChildFloat(x, "marketpricemin", marketPriceMin);
                marketPriceMax = XmlTools.tryGetChildFloat(x, "marketpricemax", marketPriceMax);
                // The sale-price factors live under a salepricepercent child; without that child
                // the stock, native and foreign values keep their previous values.
                XmlNode sns = x.SelectSingleNode("salepricepercent");
                if (sns != null) {
                    salePriceStock = XmlTools.tryGetChildFloat(sns, "stockitem",salePriceStock);
                    salePriceNative = XmlTools.tryGetChildFloat(sns, "nativeitem", salePriceNative);
                    
                    // The foreign-item range is nested one level deeper, under
                    // salepricepercent/foreignitem, with separate min and max children.
                    XmlNode sfn = sns.SelectSingleNode("foreignitem");
                    if (sfn != null) {
                        salePriceForeignMin = XmlTools.tryGetChildFloat(sfn, "min", salePriceForeignMin);
                        salePriceForeignMax = XmlTools.tryGetChildFloat(sfn, "max", salePriceForeignMax);
                    }
                }
            }
        }
        
        /// <summary>
        /// Blacksmith pricing and opening hours. The constructor holds the defaults, and
        /// LoadFromNode overrides them element by element.
        /// </summary>
        public class BlacksmithSettings : AbstractLoadableFromNode {
            public float moodmult { get; private set; }
            public int baseprice { get; private set; }
            public float pricemod { get; private set; }
            public float brokenmult { get; private set; }
            public int standardtime { get; private set; }
            public int maxprice { get; private set; }
            public int maxBarterRetry { get; private set; }
            public int openFromHour { get; private set; }
            public int openToHour { get; private set; }
            /// <summary>
            /// Converts the whole-hour opening time into the game's time units by scaling with
            /// PRIVIVANTime.oneHour.
            /// </summary>
            public float openFromFrac { get { return openFromHour * PRIVIVANTime.oneHour; } }
            /// <summary>
            /// Same scaling as openFromFrac; with the default hours, opening spans 8 × oneHour to
            /// 20 × oneHour.
            /// </summary>
            public float openToFrac { get { return openToHour * PRIVIVANTime.oneHour; } }

            /// <summary>
            /// Defaults, including opening from hour 8 to hour 20, used until an XML element
            /// overrides them.
            /// </summary>
            public BlacksmithSettings() {
                moodmult = 0.75f;
                pricemod = 0.1f;
                baseprice = 50;
                brokenmult = 7f;
                maxprice = 7000;
                standardtime = 6;
                maxBarterRetry = 3;
                openFromHour = 8;
                openToHour = 20;
            }

            public override void LoadFromNode(XmlNode x)
            {
                moodmult = XmlTools.tryGetChildFloat(x, "moodmult", moodmult);
                pricemod = XmlTools.tryGetChildFloat(x, "pricemod", pricemod);
                baseprice = XmlTools.tryGetChildInt(x, "baseprice", baseprice);
                brokenmult = XmlTools.tryGetChildFloat(x, "brokenmult", brokenmult);
                maxprice = XmlTools.tryGetChildInt(x, "maxprice", maxprice);
                standardtime = XmlTools.tryGetChildInt(x, "standardtime", standardtime);
                maxBarterRetry = XmlTools.tryGetChildInt(x, "maxbarterretry", maxBarterRetry);
                openFromHour = XmlTools.tryGetChildInt(x, "openfromhour", openFromHour);
                openToHour = XmlTools.tryGetChildInt(x, "opentohour", openToHour);
            }
        }

        /// <summary>
        /// Start and end time plus time-speed factors for normal play, passing time, and land and
        /// sea travel. The constructor values hold until LoadFromNode finds the matching element.
        /// </summary>
        public class TimeSettings : AbstractLoadableFromNode
        {
            public float starttime { get; private set; }
            public float endtime { get; private set; }
            public float normalTimeFactor { get; private set; }
            public float passTimeFactor { get; private set; }
            public float landTravelTimeFactor { get; private set; }
            public float seaTravelTimeFactor { get; private set; }

            /// <summary>
            /// Defaults for every time value, kept where the XML omits an element.
            /// </summary>
            public TimeSettings()
            {
                starttime = 103.33f;
                endtime = 1026f;
                normalTimeFactor = 60f;
                passTimeFactor = 600f;
                landTravelTimeFactor = 600f;
                seaTravelTimeFactor = 600f;
            }

            public override void LoadFromNode(XmlNode x)
            {
                starttime = XmlTools.tryGetChildFloat(x, "starttime", starttime);
                endtime = XmlTools.tryGetChildFloat(x, "endtime", endtime);
                normalTimeFactor = XmlTools.tryGetChildFloat(x, "normaltimefactor", normalTimeFactor);
                passTimeFactor = XmlTools.tryGetChildFloat(x, "passtimefactor", passTimeFactor);
                landTravelTimeFactor = XmlTools.tryGetChildFloat(x, "landtraveltimefactor", landTravelTimeFactor);
                seaTravelTimeFactor = XmlTools.tryGetChildFloat(x, "seatraveltimefactor", seaTravelTimeFactor);
            }
        }

        /// <summary>
        /// Healer base prices and the bounds of a price modifier, with constructor defaults
        /// overridden per element by LoadFromNode.
        /// </summary>
        public class HealerSettings : AbstractLoadableFromNode {
            public int basepricele { get; private set; }
            public int basepricesick { get; private set; }
            public int basepricepoison { get; private set; }
            public float minmodifier { get; private set; }
            public float maxmodifier { get; private set; }

            public HealerSettings() {
                basepricele = 1;
                basepricesick = 2;
                basepricepoison = 2;
                minmodifier = 0.85f;
                maxmodifier = 2f;
            }

            public override void LoadFromNode(XmlNode x)
            {
                basepricele = XmlTools.tryGetChildInt(x, "basepricele", basepricele);
                basepricesick = XmlTools.tryGetChildInt(x, "basepricesick", basepricesick);
                basepricepoison = XmlTools.tryGetChildInt(x, "basepricepoison", basepricepoison);
                minmodifier = XmlTools.tryGetChildFloat(x, "minmodifier", minmodifier);
                maxmodifier = XmlTools.tryGetChildFloat(x, "maxmodifier", maxmodifier);
            }
        }
        
        /// <summary>
        /// Tavern pricing, activity difficulties, ban durations and the list of scripted tavern
        /// activities. The scalars use constructor defaults overridden per element.
        /// </summary>
        public class TavernSettings : AbstractLoadableFromNode {
            public int priceclasscount { get; private set; }
            
            public int roundfill1 { get; private set; }
            public int roundfill2 { get; private set; }
            public int roundfill3 { get; private set; }

            public int basedance { get; private set; }
            public int basecheat { get; private set; }
            public int basemusic { get; private set; }
            public int basesteal { get; private set; }
            
            public int dancediffmod { get; private set; }
            public int cheatdiffmod { get; private set; }
            public int musicdiffmod { get; private set; }
            public int stealdiffmod { get; private set; }
            
            public int randomThoughtStart { get; private set; }
            public int randomThoughtEnd { get; private set; }
            public float banDurationMin { get; private set; }
            public float banDurationMax { get; private set; }
            /// <summary>
            /// Created once in the constructor and appended to on each LoadFromNode, so activities
            /// from several loads accumulate, and repeated ids are kept as separate entries.
            /// </summary>
            public List<TavernActivity> tavernActivity { get; private set; }
            
            public TavernSettings() {
                priceclasscount = 1;
                roundfill1 = 1;
                roundfill2 = 1;
                roundfill3 = 1;
                basedance = 2;
                basecheat = 4;
                basemusic = 2;
                basesteal = 4;
                
                dancediffmod = 1;
                cheatdiffmod = 3;
                musicdiffmod = 0;
                stealdiffmod = 3;
                
                randomThoughtEnd = 6;
                randomThoughtStart = 8;
                banDurationMin = 96.0f;
                banDurationMax = 336.0f;
                tavernActivity = new List<TavernActivity>();
            }
            
            /// <summary>
            /// One scripted activity: the script text, the name of the function inside it that
            /// decides availability, and texts for the caption, the who-question and the linked
            /// skill.
            /// </summary>
            public class TavernActivity {
                public string id;
                public string availFunctionName;
                public string script;
                public string caption;
                public string whoQuestion;
                public string skill;
                
                public TavernActivity(XmlNode x) {
                    id = XmlTools.tryGetChild(x,"id","noid");
                    // The fallback script text defines an IsAvailable function that returns false,
                    // matching the fallback function name chosen below.
                    script = XmlTools.tryGetChild(x,"script","function IsAvailable() { return false; }");
                    XmlNode s = x.SelectSingleNode("script");
                    if (s!=null) {
                        // The available attribute on the script element names the function to
                        // call; without it, or without a script element at all, the name is
                        // IsAvailable.
                        availFunctionName = XmlTools.tryGetAttribute(s.Attributes["available"],"IsAvailable");
                    } else {
                        availFunctionName = "IsAvailable";
                    }
                    caption = XmlTools.tryGetChild(x,"caption","");
                    whoQuestion = XmlTools.tryGetChild(x,"whoQuestion","");
                    skill = XmlTools.tryGetChild(x, "skill", "");
                }
            }

            /// <summary>
            /// Scalar values keep their current value as fallback; the activity list is appended,
            /// not replaced.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                priceclasscount = XmlTools.tryGetChildInt(x, "priceclasscount", priceclasscount);
                roundfill1 = XmlTools.tryGetChildInt(x,"roundfill1", roundfill1);
                roundfill2 = XmlTools.tryGetChildInt(x,"roundfill2", roundfill2);
                roundfill3 = XmlTools.tryGetChildInt(x,"roundfill3", roundfill3);
                basedance = XmlTools.tryGetChildInt(x,"basedance", basedance);
                basecheat = XmlTools.tryGetChildInt(x,"basecheat", basecheat);
                basemusic = XmlTools.tryGetChildInt(x,"basemusic", basemusic);
                basesteal = XmlTools.tryGetChildInt(x, "basesteal", basesteal);
                dancediffmod = XmlTools.tryGetChildInt(x,"dancediffmod", dancediffmod);
                cheatdiffmod = XmlTools.tryGetChildInt(x,"cheatdiffmod", cheatdiffmod);
                musicdiffmod = XmlTools.tryGetChildInt(x,"musicdiffmod", musicdiffmod);
                stealdiffmod = XmlTools.tryGetChildInt(x, "stealdiffmod", stealdiffmod);
                randomThoughtEnd = XmlTools.tryGetChildInt(x, "randomthoughtend", randomThoughtEnd);
                randomThoughtStart = XmlTools.tryGetChildInt(x, "randomthoughtstart", randomThoughtStart);
                banDurationMin = XmlTools.tryGetChildFloat(x, "bandurationmin", banDurationMin);
                banDurationMax = XmlTools.tryGetChildFloat(x, "bandurationmax", banDurationMax);
                // An exception while building activities is logged and ends the loop; activities
                // added before the failure stay in the list.
                try {
                    XmlNodeList xl = x.SelectNodes("tavernactivities/activity");
                    Debug.Log("Reading "+xl.Count+" Tavern Activity Entries");
                    foreach (XmlNode xn in xl) {
                        tavernActivity.Add(new TavernActivity(xn));
                    }
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Ship types for harbour travel, plus ranges for random price and speed multipliers and a
        /// prefix and count for random ship names. LoadFromNode rebuilds everything, and every
        /// fallback is zero or empty.
        /// </summary>
        public class HarborSettings : AbstractLoadableFromNode {

            public List<ShipType> ships;
            private string shipnameprefix;
            private int shipnamecount;
            public float minmultprice { get; private set; }
            public float maxmultprice { get; private set; }
            public float minmultspeed { get; private set; }
            public float maxmultspeed { get; private set; }

            /// <summary>
            /// The ships list is recreated, so only ship types from this node remain after the
            /// call.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                XmlNodeList xl = x.SelectNodes("shiptype");
                ships = new List<ShipType>(xl.Count);
                foreach (XmlNode xn in xl) {
                    ships.Add( new ShipType(xn) );
                }
                shipnameprefix = XmlTools.tryGetChild(x, "shipnameprefix", "");
                shipnamecount = XmlTools.tryGetChildInt(x, "shipnamecount", 0);
                minmultprice = XmlTools.tryGetChildFloat(x, "minmultprice", 0f);
                maxmultprice = XmlTools.tryGetChildFloat(x, "maxmultprice", 0f);
                minmultspeed = XmlTools.tryGetChildFloat(x, "minmultspeed", 0f);
                maxmultspeed = XmlTools.tryGetChildFloat(x, "maxmultspeed", 0f);
            }

            /// <summary>
            /// Random.Range with int arguments excludes the upper bound, so with a count of 20 the
            /// name is the prefix followed by 0 to 19. With a count of 0, Range(0,0) returns 0, so
            /// the name is always the prefix plus "0".
            /// </summary>
            public string randomshipname { get { return string.Format("{0}{1}",shipnameprefix,UnityEngine.Random.Range(0,shipnamecount)); } }
            /// <summary>
            /// The float overload of Random.Range includes both bounds; before a load both bounds
            /// are 0, and so is the result.
            /// </summary>
            public float randompricemult { get { return UnityEngine.Random.Range(minmultprice, maxmultprice); } }
            /// <summary>
            /// Same inclusive float range, using the speed bounds.
            /// </summary>
            public float randomspeedmult { get { return UnityEngine.Random.Range(minmultspeed, maxmultspeed); } }
            
            /// <summary>
            /// One ship type: its name, its integer base speed and its cost per mile, each falling
            /// back to empty or 0.
            /// </summary>
            public class ShipType {
                public string name { get; private set; }
                public int basespeed { get; private set; }
                public float costpermile { get; private set; }
                
                public ShipType(XmlNode x) {
                    name = XmlTools.tryGetChild(x, "name", "");
                    basespeed = XmlTools.tryGetChildInt(x, "speed", 0);
                    costpermile = XmlTools.tryGetChildFloat(x, "costpermile", 0f);
                    
                }
            }
        }
        
        /// <summary>
        /// Land speeds by route type and quality, travel and night hours as day fractions,
        /// endurance costs, weather multipliers and random-encounter dice. LoadFromNode rebuilds
        /// the dictionaries on each call.
        /// </summary>
        public class TravelSettings : AbstractLoadableFromNode {
            public Dictionary<string,LandSpeed> landspeed;
            /// <summary>
            /// Keyed by a weather value from 1 to 13; values that are missing fall back to a
            /// multiplier of 1 in getWeatherSpeed.
            /// </summary>
            private Dictionary<int,float> weatherMult;

            public float travelFrom { get; private set; }
            public float travelTo { get; private set; }
            public float nightFrom { get; private set; }
            public float nightTo { get; private set; }
            public float breakInterval { get; private set; }
            public float nightSpeed { get; private set; }
            public int auday { get; private set; }
            public int aunight { get; private set; }
            public float forcedmarchmod { get; private set; }
            public float forcedSpeed { get; private set; }
            public Dice randomLandRoll { get; private set; }
            public Dice randomSeaRoll { get; private set; }
            public int randomLandThres { get; private set; }
            public int randomSeaThres { get; private set; }

            /// <summary>
            /// Reads land speeds first and guarantees at least one entry, because getLandSpeed
            /// needs a non-empty dictionary to fall back on.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                // Keyed by each speed element's type attribute. Dictionary.Add throws
                // ArgumentException for a repeated type, which stops this load at that point.
                XmlNodeList xl = x.SelectNodes("landspeedper12hour/speed");
                landspeed = new Dictionary<string, LandSpeed>(xl.Count);
                foreach (XmlNode xn in xl) {
                    LandSpeed ls = new LandSpeed(xn);
                    landspeed.Add( ls.type, ls );
                }

                // With no usable speed elements, a single "road" entry with quality 1 and value 5
                // is added; this value is stored as given, not divided by 12 like values read from
                // XML.
                if (landspeed.Count == 0) {
                    LandSpeed ls = new LandSpeed("road");
                    ls.speed.Add(1,5f);
                    UnityEngine.Debug.LogWarning("Failed reeding landspeeds, added default");
                    landspeed.Add(ls.type, ls);
                }

                string ls_ = "";
                foreach (LandSpeed lsx in landspeed.Values)
                    ls_ += lsx.ToString()+"\n";

                // Whole hours are turned into fractions of a day by dividing by 24: a nightfrom of
                // 21 gives 0.875, and a nightto of 5 gives about 0.2083. Because the elements are
                // read as integers, only whole hours can be set.
                travelFrom = XmlTools.tryGetChildInt(x, "travelfrom",0)/24f;
                travelTo = XmlTools.tryGetChildInt(x, "travelto",0)/24f;
                nightFrom = XmlTools.tryGetChildInt(x, "nightfrom", 21)/24f;
                nightTo = XmlTools.tryGetChildInt(x, "nightto", 5)/24f;
                breakInterval = XmlTools.tryGetChildInt(x, "breakinterval", 4)/24f;
                // Plain multipliers for night travel and forced marches, falling back to 0.5 and 2
                // when the elements are missing.
                nightSpeed = XmlTools.tryGetChildFloat(x, "nightspeedmodifier", 0.5f);
                forcedSpeed = XmlTools.tryGetChildFloat(x, "forcedspeedmodifier", 2f);
                
                // The encounter rolls are built from dice strings; hasRandomEncounter compares
                // each roll against the matching threshold.
                randomLandRoll = new Dice(XmlTools.tryGetChild(x, "randomlandroll", "1W6"));
                randomLandThres = XmlTools.tryGetChildInt(x, "randomlandthres", 5);
                randomSeaRoll = new Dice(XmlTools.tryGetChild(x, "randomsearoll", "1W6"));
                // The sea threshold reads the randomseathres element; when it is missing, the
                // randomlandthres element is used, with a fallback of 6.
                randomSeaThres = XmlTools.tryGetChildInt(x, "randomseathres", XmlTools.tryGetChildInt(x, "randomlandthres", 6));
                
                // Without an auusage element, day and night fall back to 1 and 2; when the element
                // exists but lacks a night child, the night fallback is 4 instead.
                XmlNode auu = x.SelectSingleNode("auusage");
                if (auu == null) {
                    auday = 1;
                    aunight = 2;
                    forcedmarchmod = 3f;
                } else {
                    auday = XmlTools.tryGetChildInt(auu, "day", 1);
                    aunight = XmlTools.tryGetChildInt(auu, "night", 4);
                    forcedmarchmod = XmlTools.tryGetChildFloat(auu, "forcedmarchmod", 3f);
                }

                // Only val attributes from 1 to 13 are used, and a missing attribute counts as 3.
                // A multiplier of 0 is rejected with a warning, and for a repeated val with a
                // non-zero multiplier the first one is kept without a warning.
                weatherMult = new Dictionary<int, float>();
                XmlNodeList wms = x.SelectNodes("weathermult/uws");
                foreach (XmlNode wm in wms) {
                    int wid = XmlTools.tryGetAttributeInt(wm.Attributes["val"], 3);
                    if (wid>=1 && wid <= 13) {
                        float mult = XmlTools.tryGetInnertextFloat(wm, 0.9f, false);
                        if (!weatherMult.ContainsKey(wid) && mult!=0f) {
                            weatherMult.Add(wid, mult);
                        } else if (mult == 0f)
                            Debug.LogWarning("GlobalSettings.TravelSettings: Failed Reading uws Multiplier "+wm.OuterXml+" for uwsVal "+wid);
                    }
                }
            }
            
            /// <summary>
            /// Weather values that were not configured leave the speed unchanged by returning 1.
            /// </summary>
            public float getWeatherSpeed(int uwsVal) {
                if (weatherMult.ContainsKey(uwsVal))
                    return weatherMult[uwsVal];
                else
                    return 1f;
            }

            /// <summary>
            /// Falls back step by step: an unknown route type becomes "road", and if that is
            /// missing too, the first key in the dictionary's enumeration. Quality then falls back
            /// to 1 and then to the first key. Example: asking for type "forest" and quality 3,
            /// when only road exists with qualities {1: 0.5, 2: 0.4}, returns 0.5.
            /// </summary>
            internal float getLandSpeed(string speedtype, int quality) {
                if (!landspeed.ContainsKey(speedtype)) {
                    speedtype = "road";
                    if (!landspeed.ContainsKey(speedtype)) {
                        List<string> l = new List<string>();
                        l.AddRange(landspeed.Keys);
                        speedtype = l[0];
                    }
                }
                // speedtype and quality are now keys known to exist, so the lookups below cannot
                // miss unless a LandSpeed has no entries at all.
                LandSpeed l2 = landspeed[speedtype];
                if (!l2.speed.ContainsKey(quality)) {
                    quality = 1;
                    if (!l2.speed.ContainsKey(quality)) {
                        List<int> l = new List<int>();
                        l.AddRange(l2.speed.Keys);
                        quality = l[0];
                    }
                }
                return l2.speed[quality];


            }

            /// <summary>
            /// Rolls the land or the sea dice and reports an encounter when the result equals or
            /// exceeds the matching threshold.
            /// </summary>
            public bool hasRandomEncounter(bool isLand) {
                if (isLand)
                    return randomLandRoll.roll() >= randomLandThres;
                else
                    return randomSeaRoll.roll() >= randomSeaThres;
            }
            
            /// <summary>
            /// Speeds of one route type, keyed by quality. Values read from XML are divided by 12,
            /// turning the per-12-hour figure into a per-hour one: an element value of 6 is stored
            /// as 0.5.
            /// </summary>
            public class LandSpeed {
                public Dictionary<int,float> speed { get; private set; }
                public float factor { get; private set; }
                public string type { get; private set; }

                public LandSpeed(XmlNode x) {
                    speed = new Dictionary<int, float>();
                    if (x == null)
                        return;
                    XmlNodeList xl = x.SelectNodes("qual");
                    // Without qual children, the speed element's own inner text becomes the value
                    // for quality 1, with a fallback of 5, which gives 5/12.
                    if (xl.Count==0) { // Fallback to NO quality...
                        speed.Add(1, XmlTools.tryGetInnertextFloat(x, 5f)/12f);
                    } else {
                        // Each qual child is keyed by its q attribute, which falls back to 1; for
                        // a repeated q the first value wins.
                        foreach (XmlNode xn in xl) {
                            int q = XmlTools.tryGetAttributeInt(xn.Attributes["q"], 1);
                            if (!speed.ContainsKey(q))
                                speed.Add(q, XmlTools.tryGetInnertextFloat(xn, 5f)/12f);
                        }
                    }
                    // speedfactor falls back to 0 here, while the string constructor sets 1.
                    factor = XmlTools.tryGetAttributeFloat(x.Attributes["speedfactor"], 0f);
                    type = XmlTools.tryGetAttribute(x.Attributes["type"],"");
                }

                /// <summary>
                /// Creates an entry with no speeds; the caller must add at least one quality before
                /// getLandSpeed can use it.
                /// </summary>
                public LandSpeed(string tp) {
                    speed = new Dictionary<int,float>();
                    type = tp;
                    factor = 1f;
                }
                
                /// <summary>
                /// Debug text, for example "LandSpeed(road): 1: 0.5 2: 0.4", listing each quality
                /// and its per-hour speed.
                /// </summary>
                public override string ToString()
                {
                    string r = "LandSpeed("+type+"):";
                    foreach (int k in speed.Keys)
                        r += string.Format(" {0}: {1}",k,speed[k]);
                    return r;
                }
            }
                
        }
        /// <summary>
        /// Gifts per god: for each GodChoice, a list of modifier entries. The dictionary is created
        /// in the constructor and kept across loads.
        /// </summary>
        public class GodGift : AbstractLoadableFromNode {
            public GodGift() {
                gifts = new Dictionary<GodChoice, List<Gift>>();
            }
            public Dictionary<GodChoice,List<Gift>> gifts;

            public override void LoadFromNode(XmlNode x)
            {
                // Each god element replaces the whole list for its GodChoice; gods not named in
                // this node keep what an earlier load gave them.
                XmlNodeList xl = x.SelectNodes("god");
                foreach (XmlNode xn in xl) {
                    GodChoice c = GodChoice.Praios;
                    try {
                        // An id that Enum.Parse cannot read falls back to Praios, because the
                        // exception is swallowed, so a mistyped id overwrites the Praios list.
                        c = (GodChoice) Enum.Parse(typeof(GodChoice), XmlTools.tryGetAttribute(xn.Attributes["id"],"Praios"));
                    } catch (Exception) {}
                    gifts[c] = new List<Gift>();
                    // Every child element becomes a Gift: the element name picks the modifier
                    // type, the id attribute names its target, and the inner text is the amount.
                    XmlNodeList xgl = xn.SelectNodes("*");
                    foreach (XmlNode xgn in xgl) {
                        gifts[c].Add( new Gift(xgn) );
                    }
                }
            }
            
            /// <summary>
            /// One modifier granted by a god, built from a single child element of a god element.
            /// </summary>
            public class Gift {
                public ModifierType type { get; private set; }
                public string id { get; private set; }
                public int val { get; private set; }

                public Gift(XmlNode x) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"], "schwimmen");
                    try {
                        // Enum.Parse is case-sensitive here, so an element name that is not
                        // exactly a ModifierType member falls back to ModifierType.skill.
                        type = (ModifierType) Enum.Parse(typeof(ModifierType), x.Name);
                    } catch (Exception) { type = ModifierType.skill; }
                    val = XmlTools.tryGetInnertextInt(x, 0);
                }
            }

        }

        /// <summary>
        /// Character limits, hunger and thirst rates, AP multipliers, level-up and generation
        /// rules, equipment slot mapping and the list of item use actions.
        /// </summary>
        public class CharacterSettings : AbstractLoadableFromNode {
            public List<APMultiplier> apmult;
            public Levelup levelup;
            public Generation gen;
            /// <summary>
            /// Maps slot names to equip types; leftarm and rightarm share EquipType.arm, and
            /// leftring and rightring share EquipType.ring, so a type can belong to more than one
            /// slot.
            /// </summary>
            public Dictionary<string, Item.EquipType> puppet;

            /// <summary>
            /// Defaults for the scalar limits, the fixed slot mapping and the built-in use actions;
            /// LoadFromNode overrides the scalars and can append further actions.
            /// </summary>
            public CharacterSettings() {
                hunger = 0;
                thirst = 0;
                maxHunger = 100;
                maxThirst = 100;
                
                maxAttr = 18;
                minAttr = 2;
                maxSkill = 18;
                maxSpell = 18;
                hideSkillsBelow = -10;
                hideSpellsBelow = -10;

                puppet = new Dictionary<string, Item.EquipType>(15);
                puppet.Add("belly", Item.EquipType.belly);
                puppet.Add("chest", Item.EquipType.chest);
                puppet.Add("coat", Item.EquipType.coat);
                puppet.Add("head", Item.EquipType.head);
                puppet.Add("leftarm", Item.EquipType.arm);
                puppet.Add("leftring", Item.EquipType.ring);
                puppet.Add("leg", Item.EquipType.leg);
                puppet.Add("neck", Item.EquipType.neck);
                puppet.Add("rightarm", Item.EquipType.arm);
                puppet.Add("rightring", Item.EquipType.ring);
                puppet.Add("shield", Item.EquipType.shield);
                puppet.Add("shoe", Item.EquipType.shoe);
                puppet.Add("underleg", Item.EquipType.underleg);
                puppet.Add("upperarm", Item.EquipType.upperarm);
                puppet.Add("weapon", Item.EquipType.weapon);
                
                // Built-in actions that LoadFromNode extends and never removes.
                useactions = new string[] { "use", "read", "poison", "refill", "sharpen" };


            }

            public float hunger { get; private set; }
            public float thirst { get; private set; }
            public int maxHunger { get; private set; }
            public int maxThirst { get; private set; }
            public int maxAttr { get; private set; }
            public int minAttr { get; private set; }
            public int maxSkill { get; private set; }
            public int maxSpell { get; private set; }

            public int hideSkillsBelow { get; private set; }
            public int hideSpellsBelow { get; private set; }
            public string[] useactions { get; private set; }

            /// <summary>
            /// Scalars fall back to their current values. apmult, levelup and gen are replaced only
            /// when their nodes exist, so otherwise they keep earlier values and start as null.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                hunger = XmlTools.tryGetChildFloat(x, "hungerperhour", hunger);
                thirst = XmlTools.tryGetChildFloat(x, "thirstperhour", thirst);
                maxHunger = XmlTools.tryGetChildInt(x, "maxhunger", maxHunger);
                maxThirst = XmlTools.tryGetChildInt(x, "maxthirst", maxThirst);
                hideSkillsBelow = XmlTools.tryGetChildInt(x, "hideskillsbelow", hideSkillsBelow);
                hideSpellsBelow = XmlTools.tryGetChildInt(x, "hidespellsbelow", hideSpellsBelow);

                // The AP table is replaced only when at least one opplevel element exists; apmult
                // is created with capacity 5, but any number of entries is accepted.
                XmlNodeList ap = x.SelectNodes("apmult/opplevel");
                if (ap.Count>0) {
                    apmult = new List<APMultiplier>(5);
                    foreach (XmlNode xn in ap) {
                        apmult.Add(new APMultiplier(xn));
                    }
                    // Sorting by diff in descending order lets getAPMultiplier walk from the
                    // highest difference down.
                    apmult.Sort((APMultiplier a, APMultiplier b) => b.diff.CompareTo(a.diff));
                }

                // SelectSingleNode runs twice, once for the check and once for the constructor;
                // both calls return the same node.
                if (x.SelectSingleNode("levelup") != null)
                    levelup = new Levelup(x.SelectSingleNode("levelup"));
                maxAttr = XmlTools.tryGetChildInt(x, "maxposattr", maxAttr);
                minAttr = XmlTools.tryGetChildInt(x, "minnegattr", minAttr);
                maxSkill = XmlTools.tryGetChildInt(x, "maxSkill", maxSkill);
                maxSpell = XmlTools.tryGetChildInt(x, "maxSpell", maxSpell);
                if (x.SelectSingleNode("generation") != null)
                    gen = new Generation(x.SelectSingleNode("generation"));

                // Configured actions are appended after the current list, skipping empty strings
                // and ones already present, so each load can only add actions.
                XmlNodeList ua = x.SelectNodes("useactions/action");
                if (ua.Count > 0) {
                  List<string> actions = new List<string>(ua.Count+useactions.Length);
                  actions.AddRange(useactions);
                  for (int i=0; i<ua.Count; i++) {
                    string uas = ua[i].InnerText;
                    if (!string.IsNullOrEmpty(uas) && !actions.Contains(uas))
                      actions.Add(uas);
                  }
                  useactions = actions.ToArray();
                }
            }

            /// <summary>
            /// Returns the multiplier of the first entry, in descending diff order, whose diff is
            /// at most difference, or the last entry when none qualifies. With diffs [5:0.5, 0:1,
            /// -5:2], difference 7 gives 0.5, 3 gives 1, and -10 gives 2. An empty list gives 1.
            /// </summary>
            public float getAPMultiplier(int difference) {
                try {
                    if (apmult.Count == 0)
                        return 1f;
                    // A difference above the highest configured diff takes the top entry directly,
                    // which is what the loop below would also give.
                    if (difference > apmult[0].diff)
                        return apmult[0].mult;
                    APMultiplier res = apmult[0];
                    int i = 0;
                    while (res.diff > difference && i < apmult.Count - 1)
                        res = apmult[++i];
                    return res.mult;
                } catch (Exception e) {
                    // Any exception, including a NullReferenceException while apmult is still
                    // null, is logged with the current table and answered with 0.05.
                    UnityEngine.Debug.LogError("Exception occured in getAPMultiplier("+difference+"): "+e.Message+"\nAPmult field: "+KGFUtility.JoinToString(apmult, ", "));
                    return 0.05f;
                }
            }

            /// <summary>
            /// One AP table row: the diff attribute, falling back to 0, and the multiplier from the
            /// inner text, falling back to 1.
            /// </summary>
            public class APMultiplier {
                public int diff;
                public float mult;

                public APMultiplier(XmlNode x) {
                    diff = XmlTools.tryGetAttributeInt(x.Attributes["diff"],0);
                    mult = XmlTools.tryGetInnertextFloat(x,1f);
                }

                public override string ToString()
                {
                    return string.Format("[APMult: {0} {1}]",diff,mult);
                }
            }
            /// <summary>
            /// Rules for one level-up category: tries and incs counts, dice keyed by a value
            /// threshold, and a list of group ids.
            /// </summary>
            public class LevelupRuleset {
                public int tries { get; private set; }
                public int incs { get; private set; }
                public Dictionary<int, Dice> roll;
                public List<int> group;
                
                public LevelupRuleset(XmlNode i) {
                    tries = XmlTools.tryGetChildInt(i, "tries", 3);
                    incs = XmlTools.tryGetChildInt(i, "incs", 2);
                    roll = new Dictionary<int, Dice>(2);
                    group = new List<int>();
                    // With a null node, only the tries and incs fallbacks and the default rolls
                    // below apply.
                    if (i != null) {
                        XmlNodeList rolls = i.SelectNodes("roll");
                        foreach (XmlNode rr in rolls) {
                            try {
                                // A missing threshold attribute counts as -19; for a repeated
                                // threshold the first roll wins, and a roll whose Dice cannot be
                                // built is skipped silently.
                                int thres = XmlTools.tryGetAttributeInt(rr.Attributes["threshold"], -19);
                                if (!roll.ContainsKey(thres))
                                    roll.Add(thres, new Dice(rr.InnerText));
                            } catch (Exception) {
                            }
                        }
                        rolls = i.SelectNodes("group");
                        foreach (XmlNode rr in rolls) {
                            // Group ids come from inner text; a value of 0, or text that does not
                            // parse, is dropped.
                            int gid = XmlTools.tryGetInnertextInt(rr, 0);
                            if (gid != 0) group.Add(gid);
                        }
                    }
                    // Without any usable roll element, two default rolls are installed at
                    // thresholds -19 and 10.
                    if (roll.Count == 0) {
                        roll.Add(-19, new Dice("2W6+1"));
                        roll.Add(10 , new Dice("3W6+1"));
                    }
                }

                /// <summary>
                /// Returns the roll of the last key k ≤ val in the dictionary's enumeration order,
                /// which picks the highest threshold when the thresholds were added in ascending
                /// order. With the default rolls, val 12 gives the threshold-10 roll, val 5 gives
                /// the -19 roll, and val -20 matches nothing and gets the newly built "2W6+1" roll.
                /// </summary>
                public Dice getRoll(int val) {
                    Dice r = new Dice("2W6+1");
                    foreach (int k in roll.Keys) {
                        if (k <= val)
                            r = roll[k];
                    }
                    return r;
                }
                
                
            }
            /// <summary>
            /// Groups the seven rule sets; a missing sub-element still yields a LevelupRuleset with
            /// default values, because the constructor accepts null.
            /// </summary>
            public class Levelup {
                public LevelupRuleset negattrib, posattrib, skillharder, skilleasier, skill, spell, spellschool;
                /// <summary>
                /// Two fixed sets of seven attribute codes each, kept apart as positive and
                /// negative attributes.
                /// </summary>
                public string[] positiveAttributes = new string[] { "MU", "KL", "CH", "FF", "GE", "IN", "KK" };
                public string[] negativeAttributes = new string[] { "AG" , "HA" , "RA" , "GG" , "TA" , "NG" , "JZ" };
                
                public Levelup(XmlNode x) {
                    negattrib = new LevelupRuleset(x.SelectSingleNode("negattrib"));
                    posattrib = new LevelupRuleset(x.SelectSingleNode("posattrib"));
                    skillharder = new LevelupRuleset(x.SelectSingleNode("skillharder"));
                    skilleasier = new LevelupRuleset(x.SelectSingleNode("skilleasier"));
                    skill =  new LevelupRuleset(x.SelectSingleNode("skill"));
                    spell =  new LevelupRuleset(x.SelectSingleNode("spell"));
                    spellschool =  new LevelupRuleset(x.SelectSingleNode("spellschool"));
                }
            }
            
            /// <summary>
            /// Limits for positive and negative attribute values at character generation, falling
            /// back to 13/8 for positive and 7/2 for negative.
            /// </summary>
            public class Generation {
                public int maxpos;
                public int minpos;
                public int maxneg;
                public int minneg;
                
                public Generation(XmlNode x) {
                    maxpos = XmlTools.tryGetChildInt(x, "maxpos", 13);
                    minpos = XmlTools.tryGetChildInt(x, "minpos", 8);
                    maxneg = XmlTools.tryGetChildInt(x, "maxneg", 7);
                    minneg = XmlTools.tryGetChildInt(x, "minneg", 2);
                }
            }
        
        }
        
        /// <summary>
        /// Camp settings: weighted herb lists per route type, hunting and freeze modifiers, attack
        /// and after-rest probabilities, and healing effects keyed by id.
        /// </summary>
        public class CampSettings : AbstractLoadableFromNode {
            public int rationItemid { get; private set; }
            public int huntNorangedModifier { get; private set; }
            public int attackProb { get; private set; }
            public Dice afterRestEventProb { get; private set; }

            public int freezemod1 { get; private set; }
            public int freezemod2 { get; private set; }
            public int freezemodguard { get; private set; }

            public Dictionary<LandRouteType,HerbList> findableHerbs;

            public override void LoadFromNode(XmlNode x)
            {
                // One HerbList per find element, keyed by its route type; the dictionary is
                // rebuilt on each load.
                XmlNodeList xl = x.SelectNodes("herbsearch/find");
                findableHerbs = new Dictionary<LandRouteType, HerbList>(6);

                if (xl != null) {
                    foreach (XmlNode xn in xl) {
                        HerbList fh = new HerbList(xn);
                        // For a repeated route type the first list wins, and a warning is logged.
                        if (!findableHerbs.ContainsKey(fh.type))
                            findableHerbs.Add(fh.type, fh);
                        else {
                            Debug.LogWarning("CampSettings herbsearch/find: Duplicate find type "+fh.type+", first takes precedence");
                        }
                    }
                } else {
                    Debug.LogWarning("CampSettings herbsearch/find: NO Entries found, camp FindHerbs won't work properly!");
                    HerbList fh2 = new HerbList(x);
                    findableHerbs.Add(fh2.type, fh2);
                }
                
                // These scalars have no constructor defaults, so any missing element resets its
                // value to the literal fallback on every load.
                rationItemid = XmlTools.tryGetChildInt(x, "rationitemid", 45);
                huntNorangedModifier = XmlTools.tryGetChildInt(x, "huntnorangedmodifier", -4);
                attackProb = XmlTools.tryGetChildInt(x, "attackprob", 33);
                freezemod1 = XmlTools.tryGetChildInt(x, "freezemod1", 0);
                freezemod2 = XmlTools.tryGetChildInt(x, "freezemod2", -15);
                freezemodguard = XmlTools.tryGetChildInt(x, "freezemodguard", -10);
                afterRestEventProb = new Dice(XmlTools.tryGetChild(x, "afterrestevent", "1W6"));
                
                // The healing dictionary is rebuilt; effects without an id are ignored, and for a
                // repeated id the later one wins.
                healing = new Dictionary<string, HealingEffect>();
                xl = x.SelectNodes("healing/effect");
                foreach (XmlNode xn in xl) {
                    HealingEffect he = new HealingEffect(xn);
                    if (he.id != "") {
                        if (!healing.ContainsKey(he.id))
                            healing.Add(he.id, he);
                        else
                            healing[he.id] = he;
                    }
                }
            }

            /// <summary>
            /// Debug helper that draws 10 herb ids for one route type and logs how often each came
            /// up. A route type without a list throws KeyNotFoundException.
            /// </summary>
            public void testrun(LandRouteType lrt) {
                Dictionary<int,int> ccc = new Dictionary<int,int>();
                HerbList fwl = findableHerbs[lrt];
                for (int t=0; t<10; t++) {
                    int i = fwl.getWeightedItemid();
                    if (!ccc.ContainsKey(i)) {
                        ccc.Add(i, 1);
                    } else {
                        ccc[i]++;
                    }
                }
                string s = "Stats: "+string.Format("{0} items, {1} weightsum",fwl.weightlist.Count,fwl.weightsum)+"\n";
                foreach (KeyValuePair<int,int> de in ccc) {
                    s+=string.Format("{0}x {1}\n",de.Value,de.Key);
                }
                Debug.Log("Result for "+lrt+":\n"+s);
            }

            public Dictionary<string,HealingEffect> healing;
            /// <summary>
            /// Weighted herb list for one route type; weightsum is the total of all entry weights
            /// and sets the range for getWeightedItemid.
            /// </summary>
            public class HerbList {
                public LandRouteType type { get; private set; }
                public List<HerbEntry> weightlist;
                /// <summary>
                /// The setter is public, so callers that change weightlist must keep weightsum
                /// equal to the sum of the weights.
                /// </summary>
                public int weightsum { get; set; }

                public HerbList(XmlNode x) {
                    weightlist = new List<HerbEntry>();
                    XmlNodeList xl = x.SelectNodes("herb");
                    weightsum = 0;
                    foreach (XmlNode xn in xl) {
                        HerbEntry n = new HerbEntry(xn);
                        weightsum += n.weight;
                        weightlist.Add(n);
                    }
                    // When there are no herbs or every weight is 0, one entry with weight 1 and
                    // item id 60 is added so that a draw always has a result; zero-weight entries
                    // stay in the list ahead of it.
                    if (weightsum == 0) {
                        HerbEntry hwe = new HerbEntry(1,60);
                        weightsum = 1;
                        weightlist.Add(hwe);
                    }
                    // Enum.Parse throws for a type attribute that is not a LandRouteType member,
                    // and nothing here catches it, so the exception leaves LoadFromNode.
                    type = (LandRouteType)Enum.Parse(typeof(LandRouteType), XmlTools.tryGetAttribute(x.Attributes["type"],"road"));
                }

                /// <summary>
                /// Draws a number from 1 to weightsum and walks the list, adding up weights until
                /// the total reaches it. With weights [3, 1, 2], draws 1–3 give the first herb, 4
                /// gives the second and 5–6 give the third: for 5, the total goes 3, 4, 6, and the
                /// loop stops on the third herb.
                /// </summary>
                public int getWeightedItemid() {
                    // Random.Range(0, weightsum) returns 0 to weightsum−1, so adding 1 gives a
                    // 1-based target that lines up with the running totals.
                    int randweight = UnityEngine.Random.Range(0,weightsum)+1;
                    HerbEntry res = weightlist[0];
                    int wi = res.weight;
                    int i=1;
                    while (i<weightlist.Count && wi < randweight) {
                        res = weightlist[i++];
                        wi += res.weight;
                    }
                    return res.itemid;
                }

                /// <summary>
                /// Logs every entry with a name taken from a new Item built from the id, followed
                /// by the weight sum.
                /// </summary>
                public void dumpWeightedList() {
                    string s = "Herblist:\n";
                    foreach (HerbEntry he in weightlist) {
                        s += string.Format("Herb {0} (ID {1}), Weight {2}\n", new Item(he.itemid).name, he.itemid, he.weight);
                    }
                    s += "Weight Sum: "+weightsum;
                    UnityEngine.Debug.Log(s);
                }

                /// <summary>
                /// A herb's weight and item id from its attributes, falling back to weight 1 and id
                /// 60, the same item as the empty-list fallback.
                /// </summary>
                public class HerbEntry {
                    public int weight { get; private set; }
                    public int itemid { get; private set; }
                    public HerbEntry(XmlNode x) {
                        weight = XmlTools.tryGetAttributeInt(x.Attributes["weight"], 1);
                        itemid = XmlTools.tryGetAttributeInt(x.Attributes["id"], 60);
                    }
                    public HerbEntry(int w, int i) {
                        weight = w; itemid = i;
                    }
                }
            }

            /// <summary>
            /// A healing effect: its id and the tools usable for it, in document order.
            /// </summary>
            public class HealingEffect {
                public List<Tool> tools;
                public string id;

                public HealingEffect(XmlNode x) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
                    XmlNodeList xl = x.SelectNodes("tool");
                    tools = new List<Tool>(xl.Count);
                    foreach (XmlNode xn in xl) {
                        tools.Add(new Tool(xn));
                    }
                }

                /// <summary>
                /// One tool: item id, modifier and effect name. A null node leaves the defaults, 0
                /// for the numbers and null for the effect.
                /// </summary>
                public class Tool {
                    public int itemid;
                    public int mod;
                    public string effect;
                    public Tool(XmlNode x) {
                        // With a null node the constructor returns early, so effect stays null
                        // rather than "".
                        if (x == null)
                            return;
                        itemid = XmlTools.tryGetAttributeInt(x.Attributes["id"], 0);
                        mod = XmlTools.tryGetAttributeInt(x.Attributes["mod"], 0);
                        effect = XmlTools.tryGetAttribute(x.Attributes["effect"], "");
                    }
                }
            }
        }

        /// <summary>
        /// Help texts with a sort order. LoadFromNode must run first because it creates the list;
        /// ExpandFromNode then merges further entries into it.
        /// </summary>
        public class HelpSettings : AbstractLoadableFromNode, IExpandable {
            public List<HelpEntry> entry;

            /// <summary>
            /// A struct, so an element read from the list is a copy; changing it requires writing
            /// it back, as ExpandFromNode does.
            /// </summary>
            public struct HelpEntry {
                public string text;
                public int sortorder;
                public HelpEntry(string t, int so=0) {
                    text = t;
                    sortorder = so;
                }
            }

            /// <summary>
            /// Merges by exact text: a new text is appended with its order attribute, and a known
            /// text gets the new sort order on every entry with that text.
            /// </summary>
            public void ExpandFromNode(XmlNode x)
            {
                XmlNodeList xl = x.SelectNodes("entries/entry");
                foreach (XmlNode n in xl) {
                    // A linear scan per incoming entry, so merging n entries into m existing ones
                    // costs about n × m string comparisons.
                    if (entry.Where(he => he.text == n.InnerText).Count() == 0) {
                        int so = XmlTools.tryGetAttributeInt(n.Attributes["order"], 0);
                        entry.Add(new HelpEntry(n.InnerText, so));
                    } else {
                        int so = XmlTools.tryGetAttributeInt(n.Attributes["order"], 0);
                        for (int i=0; i<entry.Count; i++) {
                            // he is a copy of the struct, so the new sortorder only takes effect
                            // once it is stored back with entry[i] = he.
                            HelpEntry he = entry[i];
                            if (he.text == n.InnerText) {
                                he.sortorder = so;
                                entry[i] = he;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Replaces the list with entries in document order and keeps repeated texts as
            /// separate entries; only ExpandFromNode removes that duplication.
            /// </summary>
            public override void LoadFromNode(XmlNode x)
            {
                entry = new List<HelpEntry>();
                XmlNodeList xl = x.SelectNodes("entries/entry");
                foreach (XmlNode n in xl) {
                    int so = XmlTools.tryGetAttributeInt(n.Attributes["order"], 0);
                    entry.Add(new HelpEntry(n.InnerText, so));
                }
            }
        }

        /// <summary>
        /// Render and camera switches, the frame limit, the carry-weight multiplier, map reveal
        /// distances for town and dungeon, and movement limits keyed by bp.
        /// </summary>
        public class SystemSettings : AbstractLoadableFromNode {
            public bool runMotionBlur;
            public bool fightActionCam;
            public bool fightMovetoCam;
            public int frameLimit;
            public int maxCarryWeightMultiplier;
            public Map mapsetTown;
            public Map mapsetDungeon;

            public List<BPLimit> bpset;

            /// <summary>
            /// The default movement table, used until a movement/move element replaces it; each
            /// BPLimit takes bp, limit and AUUsage in that order.
            /// </summary>
            public SystemSettings() {
                frameLimit = -1;
                maxCarryWeightMultiplier = 140;
                bpset = new List<BPLimit>(5);
                bpset.Add(new BPLimit(8, 50 , 1f));
                bpset.Add(new BPLimit(7, 75 , 1f));
                bpset.Add(new BPLimit(5, 100, 1f));
                bpset.Add(new BPLimit(3, 110, 1f));
                bpset.Add(new BPLimit(2, 999, 1f));
            }

            public override void LoadFromNode(XmlNode x)
            {
                // Only the exact lowercase string "true" enables a switch; "True" or "1" counts as
                // false.
                runMotionBlur = XmlTools.tryGetChild(x, "runmotionblur", "false") == "true";
                fightActionCam = XmlTools.tryGetChild(x, "fightactioncam", "false") == "true";
                fightMovetoCam = XmlTools.tryGetChild(x, "fightmovetocam", "true") == "true";
                frameLimit = XmlTools.tryGetChildInt(x, "frameLimit", frameLimit);
                maxCarryWeightMultiplier = XmlTools.tryGetChildInt(x, "maxcarryweightmultiplier", maxCarryWeightMultiplier);
                // Map settings are rebuilt on every load, using reveal distances of 3.0 and 1.5
                // where their elements are missing.
                mapsetTown = new Map(x.SelectSingleNode("map/town"));
                mapsetDungeon = new Map(x.SelectSingleNode("map/dungeon"));
                
                // The default table is cleared only when at least one move element exists, so a
                // node without movement keeps the current table.
                XmlNodeList move = x.SelectNodes("movement/move");
                if (move.Count > 0) {
                    bpset.Clear();
                    foreach (XmlNode m in move) {
                        bpset.Add(new BPLimit(m));
                    }
                }
                // Sorting by bp in descending order is required by GetBPLimit, which returns the
                // first entry whose limit fits.
                bpset.Sort((BPLimit a, BPLimit b) => b.bp.CompareTo(a.bp));

            }

            /// <summary>
            /// Walks the table in descending bp order and returns the first entry with limit × kk
            /// &gt; invweight, or the last entry when none fits. With the default table and kk =
            /// 12, invweight 700 fails at 50 × 12 = 600 and passes at 75 × 12 = 900, giving bp 7,
            /// while invweight 1500 passes nothing and gets bp 2.
            /// </summary>
            public BPLimit GetBPLimit(int kk, int invweight) {
                for (int i=0; i<bpset.Count-1; i++) {
                    BPLimit bpl = bpset[i];
                    if (bpl.limit*kk > invweight) {
                        return bpl;
                    }
                }
                return bpset[bpset.Count-1];
            }
            
            /// <summary>
            /// Sends frameLimit to Unity; the default of -1 selects the platform's default frame
            /// rate.
            /// </summary>
            public void apply() {
                if (frameLimit > -1)
                    Debug.Log("Applying FrameLimit of "+frameLimit);
                else
                    Debug.Log("Not applying any FrameLimit");
                // Set even when no limit is configured, so any earlier targetFrameRate is replaced
                // with -1.
                Application.targetFrameRate = frameLimit;
            }
            
            public class Map {
                public float revealDist;
                public float fullRevealDist;

                public Map(XmlNode x) {
                    revealDist = XmlTools.tryGetChildFloat(x, "revealdist", 3.0f);
                    fullRevealDist = XmlTools.tryGetChildFloat(x, "fullrevealdist", 1.5f);
                }
            }

            /// <summary>
            /// One movement row: bp, the per-kk weight limit it allows, and its AU usage.
            /// </summary>
            public class BPLimit {
                public int bp;
                public int limit;
                public float AUUsage;

                public BPLimit(XmlNode x) {
                    limit = XmlTools.tryGetAttributeInt(x.Attributes["limit"],50,false);
                    bp = XmlTools.tryGetChildInt(x, "bp", 8, false);
                    AUUsage = XmlTools.tryGetChildFloat(x, "auusage", 1f, true);
                }

                public BPLimit(int _bp, int _limit, float _auusage) {
                    bp = _bp; limit = _limit; AUUsage = _auusage;
                }
            }
        }
        
        
        /// <summary>
        /// Spell sets for NPC classes, keyed by class id, and named spell settings. Both
        /// dictionaries persist across loads, with later data replacing earlier data per key.
        /// </summary>
        public class MagicSettings : AbstractLoadableFromNode {
            public Dictionary<int,SerializableStringDictionary<MagicSkill>> mclass;
            public Dictionary<string,SpellSetting> spellsettings;
            /// <summary>
            /// Id of the first class ever added, used by getClass as its fallback; -1 means no
            /// class has been loaded.
            /// </summary>
            private int first=-1;
            
            public MagicSettings() {
            }

            public override void LoadFromNode(XmlNode x)
            {
                // Created only once, so classes from earlier loads stay unless a later load gives
                // the same id.
                if (mclass == null)
                    mclass = new Dictionary<int, SerializableStringDictionary<MagicSkill>>();
                    
                // Needs SkillDefinition.magicskills to be loaded already. Without it the method
                // returns after creating mclass, so spellsettings can stay null.
                if (SkillDefinition.magicskills == null) {
                    UnityEngine.Debug.LogWarning("Failed loading MagicSettings, Magicskills is not initialized yet!");
                    return;
                }
                string times = "Loading NPC Magic\n";
                XmlNodeList xl = x.SelectNodes("npcmagic/class");
                foreach (XmlNode xn in xl) {
                    // A class element without an id counts as class 1.
                    int cid = XmlTools.tryGetAttributeInt(xn.Attributes["id"],1);
                    times+= "Loading ClassID "+cid+"\n";
                    SerializableStringDictionary<MagicSkill> classdef = new SerializableStringDictionary<MagicSkill>();
                    XmlNodeList xl2 = xn.SelectNodes("spell");
                    foreach (XmlNode xn2 in xl2) {
                        MagicSkill mktn = new MagicSkill();
                        string skillid = XmlTools.tryGetAttribute(xn2.Attributes["name"], "fulminictus");
                        mktn.skillname = skillid;
                        times+= "  Loading Spell "+mktn.skillname+" ("+skillid+")";
                        // A spell is added when its name is non-empty and new within this class; a
                        // spell with no name attribute is named fulminictus, so several unnamed
                        // spells collapse into one.
                        if (mktn.skillname != "" && !classdef.ContainsKey(mktn.skillname)) {
                            mktn.val = XmlTools.tryGetInnertextInt(xn2, 0);
                            times+= " at Value "+mktn.val+"\n";
                            classdef.Add(mktn.skillname, mktn);
                        } else {
                            times += " failed\n";
                        }
                    }
                    // A known class id is replaced as a whole rather than merged spell by spell;
                    // only a brand-new id can become first.
                    if (!mclass.ContainsKey(cid)) {
                        mclass.Add(cid, classdef);
                        if (first == -1) {
                            times += "Defining "+cid+" as 'first' class\n";
                            first = cid;
                        }
                    } else {
                        times += "Overriding Class Definition "+cid+"\n";
                        mclass[cid] = classdef;
                    }
                }
                
                 
                times += "Loading Spell settings\n";
                // Settings without an id attribute get "none" and are skipped; for a known id the
                // later setting replaces the earlier one.
                if (spellsettings == null)
                    spellsettings = new Dictionary<string, SpellSetting>();
                 
                xl = x.SelectNodes("spellsetting/setting");
                foreach (XmlNode xn in xl) {
                    SpellSetting ss = new SpellSetting(xn);
                    if (ss.id != "none") {
                        times += "Successfully loaded "+ss.id+"\n";
                        if (spellsettings.ContainsKey(ss.id))
                            spellsettings[ss.id] = ss;
                        else
                            spellsettings.Add(ss.id, ss);
                    } else {
                        times += "Failed loading "+xn.OuterXml+"\n";
                    }
                }
                Debug.Log(times);
            }

            /// <summary>
            /// Returns the requested class or, with a logged warning, the first class loaded; with
            /// no classes at all it throws RPGException.
            /// </summary>
            public SerializableStringDictionary<MagicSkill> getClass(int id) {
                if (mclass.ContainsKey(id))
                    return mclass[id];
                else if (first != -1) {
                    Debug.LogWarning("GlobalSettings.magic.getClass didn't find NPC Magic class id "+id+", defaulting to "+first);
                    return mclass[first];
                } else
                    throw new RPGException("No Magic Classes defined at all!");
            }
            
            /// <summary>
            /// A named setting with a list of strings and a list of ints, each in document order;
            /// an item that is not an integer becomes 0.
            /// </summary>
            public class SpellSetting {
                public string id;
                public List<string> list;
                public List<int> numlist;

                public SpellSetting(XmlNode x) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"],"none");
                    XmlNodeList xl = x.SelectNodes("list/item");
                    list = new List<string>(xl.Count);
                    foreach (XmlNode xn in xl) {
                        list.Add(xn.InnerText);
                    }
                    xl = x.SelectNodes("numlist/item");
                    numlist = new List<int>(xl.Count);
                    foreach (XmlNode xn in xl) {
                        numlist.Add(XmlTools.tryGetInnertextInt(xn, 0));
                    }
                }
            }
        }
        
        /// <summary>
        /// Recipes keyed by id, kept across loads, with a later recipe replacing an earlier one
        /// with the same id. Recipes without an id all share the key "none", each replacing the one
        /// before.
        /// </summary>
        public class AlchemySettings : AbstractLoadableFromNode {
            public SerializableStringDictionary<Recipe> recipe;

            public override void LoadFromNode(XmlNode x)
            {
                if (recipe == null)
                    recipe = new SerializableStringDictionary<Recipe>();
                XmlNodeList xl = x.SelectNodes("recipe");
                string s = "";
                foreach (XmlNode xn in xl) {
                    Recipe r = new Recipe(xn);
                    s+= "Read Recipe "+r.id+"\n";
                    if (!recipe.ContainsKey(r.id))
                        recipe.Add(r.id, r);
                    else
                        recipe[r.id] = r;
                }
            }
            
            /// <summary>
            /// One recipe: text keys, ingredient and result sets, duration, difficulty, class and
            /// an optional script.
            /// </summary>
            public class Recipe {
                public string id { get; private set; }
                public string name { get; private set; }
                public string text { get; private set; }
                public ItemSet ingredients;
                public ItemSet result;
                public float duration { get; private set; }
                public int difficulty { get; private set; }
                public string recClass { get; private set; }
                public string postscript { get; private set; }
                

                /// <summary>
                /// The raw name is a text key, and locaname passes it through LanveLio.Loca each
                /// time it is read.
                /// </summary>
                public string locaname { get { return LanveLio.Loca(name); } }
                
                public Recipe(XmlNode x) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"],"none");
                    // Missing name and text elements fall back to keys built from the id: id "x"
                    // gives "text_recipe_x_hl" and "text_recipe_x".
                    name = XmlTools.tryGetChild(x, "name", "text_recipe_"+id+"_hl");
                    text = XmlTools.tryGetChild(x, "text", "text_recipe_"+id);
                    ingredients = new ItemSet();
                    ingredients.read(x.SelectSingleNode("ingredients"),1);
                    result = new ItemSet();
                    result.read(x.SelectSingleNode("result"),1);
                    postscript = XmlTools.tryGetChild(x, "script", "");
                    recClass = XmlTools.tryGetChild(x, "class", "potion");
                    difficulty = XmlTools.tryGetChildInt(x, "difficulty", -4);
                    duration = XmlTools.tryGetChildFloat(x, "duration", 8f);
                }
            }
        }
        
        /// <summary>
        /// Town data keyed by id, kept across loads, plus the shared Defaults that each Town reads
        /// while it is built.
        /// </summary>
        public class TownSettings : AbstractLoadableFromNode {
            public Dictionary<string,Town> towninfo;
            public Defaults def;

            public override void LoadFromNode(XmlNode x)
            {
                // A default element is read first because each Town constructor reads d. Without
                // one, def keeps its previous value, which is null on the first load, so a default
                // element must appear in this or an earlier load before any town.
                XmlNode xn = x.SelectSingleNode("default");
                if (xn != null) {
                    def = new Defaults(xn);
                }
                XmlNodeList xl = x.SelectNodes("town");
                if (towninfo == null)
                    towninfo = new Dictionary<string, Town>(52);
                string msg = "Loading Towns, nodelist len "+xl.Count;
                // Towns without an id attribute get "none" and are skipped; a known id is replaced
                // by the newer definition.
                foreach (XmlNode townx in xl) {
                    Town t = new Town(townx, def);
                    if (t.id != "none") {
                        if (!towninfo.ContainsKey(t.id)) {
                            msg+="\nAdding new Town "+t.id+", mintipid "+t.mintipid;
                            towninfo.Add(t.id, t);
                        } else {
                            msg+="\nReplacing known Town "+t.id+", new mintipid "+t.mintipid;
                            towninfo[t.id] = t;
                        }
                    } else {
                        msg+="\nNo ID for onetown "+townx.OuterXml;
                    }
                }
                Debug.Log("TownSettings: Loaded "+towninfo.Count+" Towninfos");
            }
            
            /// <summary>
            /// Per-town flags, tip id range, opening-hour template ids per building type, and
            /// random-event dice.
            /// </summary>
            public class Town {
                public string id { get; private set; }
                public bool hastips { get; private set; }
                public bool hastheft { get; private set; }
                public int nobodyhome { get; private set; }
                /// <summary>
                /// Both values are derived from nobodyhome: with nobodyhome 5, getlost is 4 and
                /// mintipid is 6, or -1 when hastips is false.
                /// </summary>
                public int getlost { get { return nobodyhome-1; } }
                public int mintipid { get {
                    if (hastips)
                        return nobodyhome+1;
                    return -1;
                } }
                public int maxtipid { get; private set; }
                public Dictionary<string,OpeningHourIds> openingHours { get; private set; }
                public Dice randomEventProb { get; private set; }
                public Dice randomEventInterval { get;private set; }

                public Town(XmlNode x, Defaults d) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"], "none");
                    // hastips comes from an attribute, and only the exact string "true" sets it.
                    hastips = XmlTools.tryGetAttribute(x.Attributes["hastips"], "false") == "true";
                    nobodyhome = XmlTools.tryGetChildInt(x, "nobodyhome", 0);
                    maxtipid = XmlTools.tryGetChildInt(x, "maxtipid", 0);
                    hastheft = XmlTools.tryGetChild(x, "hastheft", d.hastheft.ToString()) == "true";
                    randomEventInterval = new Dice(XmlTools.tryGetChild(x, "randomeventinterval", d.randomEventInterval.ToString()));
                    randomEventProb = new Dice(XmlTools.tryGetChild(x, "randomeventprob", d.randomEventProb.ToString()));

                    // The map always has a "default" entry. A later openingHour element with the
                    // same buildingType, including "default", is skipped with a warning, so the
                    // first definition wins.
                    openingHours = new Dictionary<string, OpeningHourIds>();
                    openingHours.Add("default", new OpeningHourIds());
                    XmlNodeList xl = x.SelectNodes("openingHour");
                    foreach (XmlNode xn in xl) {
                        OpeningHourIds ohids = new OpeningHourIds(xn);
                        if (!openingHours.ContainsKey(ohids.buildingType))
                            openingHours.Add(ohids.buildingType, ohids);
                        else
                            Debug.LogWarning("Not adding duplicate openingHours definition for buildingType = "+ohids.buildingType+", townId = "+id);
                    }
                    // After the configured entries, market and trader are filled in with their
                    // default template ids if still missing, so these three building types can
                    // always be looked up.
                    if (!openingHours.ContainsKey("market"))
                        openingHours.Add("market", new OpeningHourIds() { buildingType = "market", hourTemplate = "default_market", dayTemplate = "default_market" });
                    if (!openingHours.ContainsKey("trader"))
                        openingHours.Add("trader", new OpeningHourIds() { buildingType = "trader", hourTemplate = "default_trader", dayTemplate = "default_trader" });
                }

                /// <summary>
                /// Names the hour template and day template for one building type; the template
                /// strings match the default constants in OpeningHours and OpeningDays.
                /// </summary>
                public class OpeningHourIds {
                    public const string buildingTypeDefault = "default";
                    public const string buildingTypeMarket = "market";
                    public const string buildingTypeTrader = "trader";


                    public string buildingType { get; set; }
                    public string hourTemplate { get; set; }
                    public string dayTemplate { get; set; }

                    public OpeningHourIds() {
                        buildingType = buildingTypeDefault;
                        hourTemplate = buildingTypeDefault;
                        dayTemplate = buildingTypeDefault;
                    }

                    /// <summary>
                    /// First picks template defaults that depend on the building type, then lets
                    /// hourTemplate and dayTemplate children override them. For buildingType market
                    /// with only hourTemplate "x", the hour template is "x" and the day template is
                    /// default_market.
                    /// </summary>
                    public OpeningHourIds(XmlNode x) {
                        buildingType = XmlTools.tryGetChild(x, "buildingType", buildingTypeDefault);
                        switch (buildingType) {
                            case buildingTypeMarket:
                                hourTemplate = "default_market";
                                dayTemplate = "default_market";
                                break;
                            case buildingTypeTrader:
                                hourTemplate = "default_trader";
                                dayTemplate = "default_trader";
                                break;
                            default:
                                hourTemplate = buildingTypeDefault;
                                dayTemplate = buildingTypeDefault;
                                break;
                        }
                        hourTemplate = XmlTools.tryGetChild(x, "hourTemplate", hourTemplate);
                        dayTemplate = XmlTools.tryGetChild(x, "dayTemplate", dayTemplate);
                    }
                }
            }

            /// <summary>
            /// Fallback values for towns, read from the default element; without their elements,
            /// theft is off, the interval uses "1W60+60" and the probability uses "1W6".
            /// </summary>
            public class Defaults {
                public bool hastheft { get;private set; }
                public Dice randomEventProb { get;private set; }
                public Dice randomEventInterval { get;private set; }
                
                public Defaults(XmlNode x) {
                    hastheft = XmlTools.tryGetChild(x, "hastheft", "false") == "true";
                    randomEventInterval = new Dice(XmlTools.tryGetChild(x, "randomeventinterval", "1W60+60"));
                    randomEventProb = new Dice(XmlTools.tryGetChild(x, "randomeventprob", "1W6"));
                }
            }
        }
        
        /// <summary>
        /// Equipment wear in battle, as a dice roll and a threshold, both rebuilt on every load.
        /// </summary>
        public class BattleSettings : AbstractLoadableFromNode {
            public Dice wearRoll { get;private set; }
            public int wearThreshold { get;private set; }
            
            public override void LoadFromNode(XmlNode x)
            {
                wearRoll = new Dice(XmlTools.tryGetChild(x, "wearroll", "1W10"));
                wearThreshold = XmlTools.tryGetChildInt(x, "wearthreshold", 1);
            }
        }
        
        /// <summary>
        /// Companions keyed by name, kept across loads, with later definitions replacing earlier
        /// ones.
        /// </summary>
        public class CompanionSettings : AbstractLoadableFromNode {
            public Dictionary<string,Comp> companions;

            public override void LoadFromNode(XmlNode x)
            {
                if (companions == null)
                    companions = new Dictionary<string, Comp>(6);
                // Each comp element with a name is counted, whether it adds a new companion or
                // replaces one; unnamed entries, named "none", are skipped.
                XmlNodeList xl = x.SelectNodes("comp");
                int j = 0;
                foreach (XmlNode xn in xl) {
                    Comp c = new Comp(xn);
                    if (c.name != "none") {
                        j++;
                        if (!companions.ContainsKey(c.name)) {
                            companions.Add(c.name, c);
                        } else {
                            companions[c.name] = c;
                        }
                    }
                }
                Debug.Log("read "+j+" companions");
            }

            /// <summary>
            /// Returns the name of the first companion, in dictionary enumeration order, with the
            /// given town and tavern id, or "" when none matches; the active flag is not checked.
            /// </summary>
            public string getCompanion(string townid, string tavernid) {
                foreach (Comp c in companions.Values) {
                    if (c.town == townid && c.tavernid == tavernid)
                        return c.name;
                }
                return "";
            }
            
            /// <summary>
            /// One companion: location, enter and leave scripts, stay lengths, the delay after
            /// leaving, the leave dice and the towns it may leave to.
            /// </summary>
            public class Comp {
                public string name { get; private set; }
                public string town { get; private set; }
                public string tavernid { get; private set; }
                public string onenter { get; private set; }
                public string onleave { get; private set; }
                public List<string> leaveTown;
                public float minStay { get; private set; }
                public float maxStay { get; private set; }
                public float afterLeaveDelay { get; private set; }
                public Dice leaveProb { get;private set; }
                public bool active { get; private set; }

                public Comp(XmlNode x) {
                    name = XmlTools.tryGetAttribute(x.Attributes["name"], "none");
                    town = XmlTools.tryGetChild(x, "town", "thorwal");
                    tavernid = XmlTools.tryGetChild(x, "tavernid", "3");
                    onenter = XmlTools.tryGetChild(x, "onenter", "");
                    onleave = XmlTools.tryGetChild(x, "onleave", "");
                    minStay = XmlTools.tryGetChildFloat(x, "minstay", 30);
                    maxStay = XmlTools.tryGetChildFloat(x, "maxstay", 180);
                    afterLeaveDelay = XmlTools.tryGetChildFloat(x, "afterleavedelay", 30);
                    leaveProb = new Dice(XmlTools.tryGetChild(x, "leaveprob", "1W3"));
                    leaveTown = new List<string>();
                    XmlNodeList ltl = x.SelectNodes("leavetown/town");
                    foreach (XmlNode tn in ltl)
                        leaveTown.Add(tn.InnerText);
                    // Only the exact string "true" counts, and a missing element defaults to
                    // active.
                    active = XmlTools.tryGetChild(x, "active", "true") == "true";
                }
            }
        }

        /// <summary>
        /// Hour ranges keyed by id. The dictionary is rebuilt on each load.
        /// </summary>
        public class OpeningHours : AbstractLoadableFromNode {
            public Dictionary<string, OpeningHour> openingHours { get; private set; }
            public const string defaultOpeningHour = "default";
            public const string defaultOpeningHourMarket = "default_market";
            public const string defaultOpeningHourTrader = "default_trader";

            public override void LoadFromNode(XmlNode x) {
                XmlNodeList xl = x.SelectNodes("openingHour");
                openingHours = new Dictionary<string, OpeningHour>();
                foreach (XmlNode xn in xl) {
                    OpeningHour oh = new OpeningHour(xn);
                    // Dictionary.Add throws ArgumentException for a repeated id, including two
                    // entries without an id attribute, which both get "".
                    openingHours.Add(oh.id, oh);
                }
            }

            /// <summary>
            /// One named hour range; a missing hourMin or hourMax becomes 0.
            /// </summary>
            public class OpeningHour {
                public string id { get; private set; }
                public float hourMin { get; private set; }
                public float hourMax { get; private set; }

                public OpeningHour(XmlNode x) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
                    hourMin = XmlTools.tryGetChildFloat(x, "hourMin", 0f);
                    hourMax = XmlTools.tryGetChildFloat(x, "hourMax", 0f);
                }
            }
        }

        /// <summary>
        /// Day patterns keyed by id, kept across loads; the indexer assignment lets a later pattern
        /// replace one with the same id without throwing.
        /// </summary>
        public class OpeningDays : AbstractLoadableFromNode {
            public Dictionary<string, OpeningDay> openingDays { get; private set; }
            public const string defaultOpeningDays = "default";
            public const string defaultOpeningDaysMarket = "default_market";
            public const string defaultOpeningDaysTrader = "default_trader";
            
            public override void LoadFromNode(XmlNode x) {
                if (openingDays == null)
                    openingDays = new Dictionary<string, OpeningDay>();
                XmlNodeList xl = x.SelectNodes("openingDay");
                int z = 0;
                foreach (XmlNode xn in xl) {
                    OpeningDay oh = new OpeningDay(xn);
                    // The indexer also accepts repeated ids within one node, where the last one
                    // wins, and z counts every element, duplicates included.
                    openingDays[oh.id] = oh;
                    z++;
                }
                Debug.Log("Read "+z+" opening days.");
            }

            /// <summary>
            /// A day of the week and a position in the month, both zero-based after OpeningDay
            /// converts them.
            /// </summary>
            public class Weekday {
                public int DayOfWeek { get; set; }
                public int TimeInMonth { get; set; }
            }

            public class OpeningDay {
                public string id { get; private set; }
                public string loca { get; private set; }
                public List<Weekday> weekdaysOpen { get; private set; }

                /// <summary>
                /// Builds one pattern from weekday elements: the inner text is the day and the
                /// timeinmonth attribute the position, both read as 1-based numbers.
                /// </summary>
                public OpeningDay(XmlNode x) {
                    id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
                    loca = XmlTools.tryGetChild(x, "loca", "");
                    weekdaysOpen = new List<Weekday>();
                    XmlNodeList wnl = x.SelectNodes("weekday");
                    foreach (XmlNode xnw in wnl) {
                        int day = XmlTools.tryGetInnertextInt(xnw, 0);
                        int time = XmlTools.tryGetAttributeInt(xnw.Attributes["timeinmonth"], 0);
                        // Both values are shifted from 1-based to 0-based: <weekday
                        // timeinmonth="2">3</weekday> becomes DayOfWeek 2 and TimeInMonth 1, and a
                        // missing or unreadable value (0) becomes -1.
                        day--;
                        time--;
                        weekdaysOpen.Add(new Weekday() { DayOfWeek = day, TimeInMonth = time });
                    }
                }
            }
            

        }
    }
}
