/*
 * Turns game events into stat and achievement updates and hands them to a backend chosen in
 * Initialize: the Steam backend when a Steam interface exists, otherwise the empty one. Most event
 * methods read the current value, add to it and write it back with an immediate store. They may
 * then show a progress notice for the matching achievement through CommunicateProgress. Dungeon
 * visits are also remembered per dungeon in PlayerPrefs, so each is counted once. Initialize must
 * run first, since most members go through StatsImplementation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PRIVIVAN.Model;

public class StatsController
{
    #region constants

	/// <summary>
	/// Ids are passed as-is to the backend. Stat ids must match the keys the Steam backend caches,
	/// or setting them throws inside that backend.
	/// </summary>
	private const string statKeyVisitDungeons = "STAT_VISIT_ORIGINAL_DUNGEONS";
	private const string achKeyVisitDungeons = "ACH_VISIT_ALL_DUNG_15";
	
	private const string statKeyMusicDucats = "STAT_MUSIC_DUCATS";
	private const string achKeyMusicDucats = "ACH_MUSIC_DUCATS_50";
	
	private const string statKeyFailCarouse = "STAT_FAILCAROUSE";
	private const string achKeyFailCarouse = "ACH_FAIL_CAROUSE_10";
	
	private const string statKeyProvision = "STAT_PROVISIONS";
	private const string achKeyProvision = "ACH_PROVISIONS_500";
	
	private const string statKeyBargainDucats = "STAT_BARGAINING_DUCATS";
	private const string achKeyBargainDucats = "ACH_BARG_50";
	
	private const string statKeySecretDoor = "STAT_SECRETDOOR";

	private const string statKeyAIBattles = "STAT_AIBATTLES";
	
	private const string statKeyMiracles = "STAT_MIRACLES";
	private const string achKeyMiracles = "ACH_MIRACLES_5";

    private const string statKeyBeggarDucats = "STAT_BEGGAR_DUCATS";
	
	private const string statKeyWeaponBroken = "STAT_WEAPONBROKEN";
	
	private const string statKeyLandJourney = "STAT_LANDJOURNEY";
	private const string achKeyLandJourney = "ACH_OVERLAND_20";
	
	private const string statKeySeaJourney = "STAT_SEAJOURNEY";
	private const string achKeySeaJourney = "ACH_SEA_20";
	
	private const string statKeyPoison = "STAT_POISON";
	
	private const string statKeyLockPick = "STAT_LOCKPICK";
	
	private const string statKeySummonSkeleton = "STAT_SUMMONSKELETON";
	private const string statKeySummonGhost = "STAT_SUMMONGHOST";

    private const string statKeyDonateDucats = "STAT_DONATE_DUCATS";

    #endregion

    #region statprefs
	
    /// <summary>
    /// Prefix for one PlayerPrefs flag per dungeon name, e.g. "stats_visited_dng_dngf046".
    /// </summary>
    private const string statPrefsKeyVisitedDungeon = "stats_visited_dng_";

	/// <summary>
	/// A missing key reads as 0 and so as false; only a stored 1 counts as true.
	/// </summary>
	private bool PlayerPrefsGetBool(string key) {
		return PlayerPrefs.GetInt(key, 0) == 1;
	}
	
	private void PlayerPrefsSetBool(string key, bool value) {
		int intvalue = (value) ? 1 : 0;
		PlayerPrefs.SetInt(key, intvalue);
	}

    #endregion

    #region statskeyvis
    
    public void CheckStatsOriginalDungeon(string enteredDungeon)
    {
        // The same fixed list of 15 ids as in SyncVisitedOriginalDungeonState. Its Count is the
        // max passed to CommunicateProgress.
        List<string> originalDungeons = new List<string>(15);
        originalDungeons.AddRange(new string[]{
            "dngship",
            "dngf046",
            "dngf051",
            "dngf061",
            "dngf076",
            "dngf094",
            "dngf100",
            "dngf108",
            "dngf126",
            "dngf129",
            "dngf131",
            "dngober",
            "dngprem",
            "dngthorwal",
            "dngfinal"
        });
		
		string key = statPrefsKeyVisitedDungeon + enteredDungeon;
		// The flag is set for any dungeon name, original or not, so each name is handled only on
		// its first visit.
		if (!PlayerPrefsGetBool(key)) {
			PlayerPrefsSetBool(key, true);
			if (originalDungeons.Contains(enteredDungeon)) {
                // With interval 5 and max 15, progress shows at the 5th and 10th original dungeon.
                // The 15th is not shown, since vcount must be below max.
                int vcount = IncrementStatInt(statKeyVisitDungeons);
                CommunicateProgress(achKeyVisitDungeons, 5, originalDungeons.Count, vcount);
            } else {
				Debug.Log("Dungeon-Stats: Already visited dungeon " + enteredDungeon);
			}
		} else {
			Debug.Log("Dungeon-Stats: Already visited dungeon " + enteredDungeon);
		}
	}

    /// <summary>
    /// counts the original dungeons marked as visited in the player prefs and writes that count to the visited dungeons stat
    /// </summary>
    public void SyncVisitedOriginalDungeonState()
    {
        List<string> originalDungeons = new List<string>(15);
        originalDungeons.AddRange(new string[]{
            "dngship",
            "dngf046",
            "dngf051",
            "dngf061",
            "dngf076",
            "dngf094",
            "dngf100",
            "dngf108",
            "dngf126",
            "dngf129",
            "dngf131",
            "dngober",
            "dngprem",
            "dngthorwal",
            "dngfinal"
        });


        // Rebuilds the stat from the PlayerPrefs flags alone. For example, flags for 3 of the 15
        // dungeons set the stat to 3 and store it, overwriting whatever the backend held.
        int toSet = 0;
        foreach (var originalDungeon in originalDungeons)
        {
            string key = statPrefsKeyVisitedDungeon + originalDungeon;
            if (PlayerPrefsGetBool(key))
            {
                toSet += 1;
            }
        }
        SetStatInt(statKeyVisitDungeons, toSet);
    }


    public void IncrementAIBattles()
    {
        IncrementStatInt(statKeyAIBattles);
    }

    public void IncrementMusicDucats(float increment)
    {
        // The float overload of CommunicateProgress floors the sum. Going from 9.5 to 10.2 ducats
        // floors to 10 and shows 10/50.
        float gosum = IncrementStatFloat(statKeyMusicDucats, increment);
        CommunicateProgress(achKeyMusicDucats, 10, 50, gosum);
    }

        public void IncrementFailCarouse()
        {
            int vcount = IncrementStatInt(statKeyFailCarouse);
            CommunicateProgress(achKeyFailCarouse, 5, 10, vcount);
        }

    private void CommunicateProgress(string ach, int interval, int max, int vcount) {
        // Shows progress only on an exact multiple of interval strictly between 0 and max. For
        // fail carouse (interval 5, max 10) that is only 5; reaching 10 shows nothing.
        if ((vcount > 0) && (vcount % interval == 0) && (vcount < max)) {
            StatsImplementation.ShowAchievementProgress(ach, vcount, max);
        }
    }

    private void CommunicateProgress(string ach, int interval, int max, float floatVal) {
        CommunicateProgress(ach, interval, max, Mathf.FloorToInt(floatVal));
    }
    
    public void IncrementProvisionsHunted(int amount)
        {
            // Adds the whole amount at once, so a jump over a multiple of 25, e.g. 24 to 27, shows
            // no progress.
            int vcount = IncrementStatInt(statKeyProvision, amount);
            CommunicateProgress(achKeyProvision, 25, 500, vcount);
        }

        public void IncrementBargainDucats(float increment)
        {
            float value = IncrementStatFloat(statKeyBargainDucats, increment);
            CommunicateProgress(achKeyBargainDucats, 10, 50, value);
        }

    /// <summary>
    /// since for steam purposes the player wants to know how much he donated to pseudo gods ...
    /// </summary>
    /// <param name="increment"></param>
    public void IncrementDonateTempleDucats(float increment)
    {
        // Rounds to the nearest int before adding. A donation under 0.5 becomes 0, and
        // IncrementStatInt then only logs a warning.
        IncrementStatInt(statKeyDonateDucats, Mathf.RoundToInt(increment));
    }

        public void IncrementSecretDoors()
        {
            IncrementStatInt(statKeySecretDoor);
        }

        public void IncrementMiracles()
        {
            int vcount = IncrementStatInt(statKeyMiracles);
            // Interval 1 with max 5 shows progress for counts 1 to 4.
            CommunicateProgress(achKeyMiracles, 1, 5, vcount);
        }


        public void IncrementWeaponsBroken()
        {
            IncrementStatInt(statKeyWeaponBroken);
        }

        public void IncrementJourneys(bool landJourney)
        {
            if (landJourney)
            {
                int vcount = IncrementStatInt(statKeyLandJourney);
                CommunicateProgress(achKeyLandJourney, 5, 20, vcount);
            }
            else
            {
                int vcount = IncrementStatInt(statKeySeaJourney);
                CommunicateProgress(achKeySeaJourney, 5, 20, vcount);
            }
        }

        public void IncrementPoisonsCooked()
        {
            IncrementStatInt(statKeyPoison);
        }

        public void IncrementLockPicks()
        {
            IncrementStatInt(statKeyLockPick);
        }


        public void IncrementSummonGhosts()
        {
            IncrementStatInt(statKeySummonGhost);
        }

        public void IncrementSummonSkeleton()
        {
            IncrementStatInt(statKeySummonSkeleton);
        }

#endregion



    #region Debugging
	public void CompleteTestRun() {
		// Passing false defers storing, and the single StoreStats call below sends all the
		// increments together.
		IncrementStatFloat(statKeyMusicDucats, 1.5f, false);
		IncrementStatFloat(statKeyBargainDucats, 1.5f, false);
		IncrementStatFloat(statKeyBeggarDucats, 1.5f, false);
		IncrementStatInt(statKeyVisitDungeons, 2, false);
		IncrementStatInt(statKeyFailCarouse, 2, false);
		IncrementStatInt(statKeyProvision, 2, false);
		IncrementStatInt(statKeySecretDoor, 2, false);
		IncrementStatInt(statKeyAIBattles, 2, false);
		IncrementStatInt(statKeyMiracles, 2, false);
		IncrementStatInt(statKeyWeaponBroken, 2, false);
		IncrementStatInt(statKeyLandJourney, 2, false);
		IncrementStatInt(statKeySeaJourney, 2, false);
		IncrementStatInt(statKeyPoison, 2, false);
		IncrementStatInt(statKeyLockPick, 2, false);
		IncrementStatInt(statKeySummonSkeleton, 2, false);
		IncrementStatInt(statKeySummonGhost, 2, false);
        IncrementStatInt(statKeyDonateDucats, 2, false);


		StatsImplementation.StoreStats();

		// Each unlock checks IsAchievementUnlocked first and logs errors instead of stopping, so
		// the rest of the list still runs.
		SetAchievementUnlocked("ACH_INTER_RITUALS");
		SetAchievementUnlocked("ACH_STRENGTH_20");
		SetAchievementUnlocked("ACH_ARMOR_10");
		SetAchievementUnlocked("ACH_HEALING_ILLNESS");
		SetAchievementUnlocked("ACH_CAUGHT_STEALING");
		SetAchievementUnlocked("ACH_BATTLE_AXE");
		SetAchievementUnlocked("ACH_OVERLOAD");
		SetAchievementUnlocked("ACH_ARMOR_0");
		SetAchievementUnlocked("ACH_ATTACK_PARTY");
		SetAchievementUnlocked("ACH_CURSED_ITEM");
		SetAchievementUnlocked("ACH_SAVE_DUCATS_250");
		SetAchievementUnlocked("ACH_SPEND_ALL_MONEY");
		SetAchievementUnlocked("ACH_RESURRECT");
		SetAchievementUnlocked("ACH_NIGHTWATCH_3");
		SetAchievementUnlocked("ACH_RAT_BITE");
		SetAchievementUnlocked("ACH_KILL_NOBODY");
		SetAchievementUnlocked("ACH_ESCAPE_BATTLE");
		SetAchievementUnlocked("ACH_TRAP");
		SetAchievementUnlocked("ACH_GRIFFIN");
		SetAchievementUnlocked("ACH_NO_ORCS");
		SetAchievementUnlocked("ACH_ORCS");
		SetAchievementUnlocked("ACH_FOUND_BARBARIANS");
		SetAchievementUnlocked("ACH_FOUND_MEMORIAL");
	}
	
	public void StatsTestRun() {
		// Sets absolute values rather than adding, again with one store at the end.
		SetStatFloat(statKeyMusicDucats, 1.5f, false);
		SetStatFloat(statKeyBargainDucats, 1.5f, false);
		SetStatFloat(statKeyBeggarDucats, 1.5f, false);
		SetStatInt(statKeyVisitDungeons, 2, false);
		SetStatInt(statKeyFailCarouse, 2, false);
		SetStatInt(statKeyProvision, 2, false);
		
		
		StatsImplementation.StoreStats();
	}
    #endregion


    #region Common
    public void ClearStats()
    {
        // Not wrapped in a try, so a backend exception reaches the caller.
        StatsImplementation.ClearStats();
    }

    public void SetStatInt(string id, int value, bool store = true)
    {
        try
        {
            // The Steam backend throws here for an id it doesn't cache. The catch logs it, so the
            // caller sees no error.
            StatsImplementation.SetStatInt(id, value);
			if (store) {
				StatsImplementation.StoreStats();
			}
			Log("Set int stat '" + id + "' with value '" + value + "'.");
        }
        catch (Exception e)
        {
            string errorStat = "Failed to set int stat '" + id + "' with value '" + value + "'. Exception: " + e.ToString();
            LogError(errorStat);
        }
    }
	
	public void SetStatFloat(string id, float value, bool store = true)
    {
		try
        {
            StatsImplementation.SetStatFloat(id, value);
			if (store) {
				StatsImplementation.StoreStats();
			}
			Log("Set float stat '" + id + "' with value '" + value + "'.");
        }
        catch (Exception e)
        {
            string errorStat = "Failed to set float stat '" + id + "' with value '" + value + "'. Exception: " + e.ToString();
            LogError(errorStat);
        }
    }

    public int IncrementStatInt(string id, int increment = 1, bool store = true) {
        // Read outside the try, so a failing read, e.g. RPGException from Steam for an uncached
        // id, propagates to the caller.
        int currentValue = StatsImplementation.GetStatInt(id);

        // A zero increment skips the write and the store and returns the current value.
        if (increment == 0) {
            Debug.LogWarning("increment == 0. Not performing int increment.");
            return currentValue;
        }

        try {
            // SetStatInt catches and logs its own errors, so the sum is returned even when the
            // write did not take effect.
            SetStatInt(id, (currentValue + increment), store);
            Log("Incremented int stat '" + id + "' to value '" + (currentValue + increment) + "'.");
            return (currentValue + increment);
        } catch (Exception e) {
            string errorStat = "Failed to increment int stat '" + id + "'. Exception: " + e.ToString();
            LogError(errorStat);
            // Returns 0 here, while IncrementStatFloat returns the unchanged current value on the
            // same path.
            return 0;
        }
    }

	public float IncrementStatFloat(string id, float increment, bool store = true) {
		float currentValue = StatsImplementation.GetStatFloat(id);

		if (increment == 0) {
			Debug.LogWarning("increment == 0F. Not performing float increment.");
			return currentValue;
		}

		try {
			SetStatFloat(id, (currentValue + increment), store);
			Log("Incremented float stat '" + id + "' to value '" + (currentValue + increment) + "'.");
			return (currentValue + increment);
		} catch (Exception e) {
			string errorStat = "Failed to increment float stat '" + id + "'. Exception: " + e.ToString();
			LogError(errorStat);
			return currentValue;
		}
	}

    public int GetStatInt(string id)
    {
        // On failure the default 0 is returned after logging, so callers can't tell a failed read
        // from a zero stat.
        int result = 0;

        try
        {
            result = StatsImplementation.GetStatInt(id);
			Log("Got int stat '" + id + "' with value '" + result + "'.");
        }
        catch (Exception e)
        {
            string errorStat = "Failed to get int stat '" + id + "'. Exception: " + e.ToString();
            LogError(errorStat);
        }
        return result;
    }
	
	public float GetStatFloat(string id)
    {
        float result = 0;
        try
        {
            result = StatsImplementation.GetStatFloat(id);
			Log("Got float stat '" + id + "' with value '" + result + "'.");
        }
        catch (Exception e)
        {
            string errorStat = "Failed to get float stat '" + id + "'. Exception: " + e.ToString();
            LogError(errorStat);
        }
        return result;
    }

    public void SetAchievementUnlocked(string id)
    {
		try
        {
			// Checking first keeps an unlocked achievement from being set again. With the empty
			// backend this check is always true, so nothing is set.
			if (!StatsImplementation.IsAchievementUnlocked(id)) {
				StatsImplementation.SetAchievementUnlocked(id);
				Log("SetAchievementUnlocked '" + id + "'.", true);
			} else {
				Log("Achievement '" + id + "' is already unlocked.", true);
			}
        }
        catch (Exception e)
        {
            string errorstat = "Failed to set achievement '"+ id + "'. Exception: " + e.ToString();
            // Sends the exception object itself to the Unity console as well as the LogError text.
            Debug.LogException(e);
            LogError(errorstat);
        }
    }

    #endregion

    #region achievements

    public void ShowAchievementProgress (string id, int cur, int max) {
        // Passes cur and max through unchecked; the interval rules live only in
        // CommunicateProgress.
        StatsImplementation.ShowAchievementProgress(id, cur, max);
    }

    #endregion

    #region loghelpers


    /// <summary>
    /// Errors go to both MCP and Unity unless a flag turns one off. Log defaults to neither, so
    /// Log(message) alone writes nothing.
    /// </summary>
    private void LogError(string message, bool logMCP = true, bool logUnity = true) {
        if (logMCP) {
            MCP.LogError(message);
        }
        if (logUnity) {
            Debug.LogError(message);
        }
    }
    
	private void Log(string message, bool logMCP = false, bool logUnity = false) {
		if (logMCP) {
			MCP.Log(message);
		}
		if (logUnity) {
			Debug.Log(message);
		}
	}
	#endregion

    #region implementation

    /// <summary>
    /// Null until Initialize runs; most public members dereference it.
    /// </summary>
    private AbstractStatsImplementation StatsImplementation { get; set; }

    public void Initialize()
    {
        // The empty backend is the default and is replaced when Steam is present.
        // StatsImplSteam.Initialize checks the interface again and logs an error if it is gone.
        StatsImplementation = new StatsImplEmpty();
        if (Steamworks.SteamInterface != null)
        {
            Log("STATS: Initializing Steam Interface");
            StatsImplementation = new StatsImplSteam();
        }

        // Runs Initialize on whichever backend was chosen. For Steam this starts the asynchronous
        // stats download.
        StatsImplementation.Initialize();
    }

    #endregion

}
