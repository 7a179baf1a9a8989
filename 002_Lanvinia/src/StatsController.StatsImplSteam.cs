/*
 * Keeps Steam stats in step with a local cache of typed values. Initialize subscribes to the Steam
 * stats callbacks once, resets the cache to zeros and asks Steam for the current stats. The
 * UserStatsReceived callback later copies the server values into the cache. Setters write the
 * cache first and then forward to Steam. Getters answer from the cache for known ids and query
 * Steam only for ids outside it. Stats must be set by Initialize before any other member runs.
 */
using System;
using System.Collections.Generic;
using PRIVIVAN.Model;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

public class StatsImplSteam : AbstractStatsImplementation {
    /// <summary>
    /// Guards the event subscriptions so that a repeated Initialize doesn't add the handlers a
    /// second time, which would run each callback twice.
    /// </summary>
    private bool eventsRegistered;

    /// <summary>
    /// Cache keyed by Steam stat id. Each entry fixes at creation whether the stat is int or float.
    /// SetStatInt and SetStatFloat throw KeyNotFoundException for ids not added in InitStatValues.
    /// </summary>
    private Dictionary<string, StatVal> StatValues; 

    /// <summary>
    /// Assigned in Initialize and again when stats arrive. It is null until Initialize finds a
    /// Steam interface, so calls before that throw NullReferenceException.
    /// </summary>
    private IStats Stats { get; set; }

    /// <summary>
    /// Holds either kind of stat in one float, and isInt picks which accessor is valid. Using the
    /// other accessor throws NotImplementedException.
    /// </summary>
    private class StatVal {
        private float _value;

        public bool isInt;
        
        public StatVal(int val) {
            isInt = true;
            _value = val;
        }

        public StatVal(float val) {
            isInt = false;
            _value = val;
        }

        public int IntVal { 
            get { 
                if (isInt) {
                    // Ints are stored exactly in the float up to 2^24, so flooring returns the
                    // stored integer, e.g. 7 stays 7.
                    return Mathf.FloorToInt(_value);
                } else {
                    throw new NotImplementedException();
                }
            } set { 
                if (isInt) {
                    _value = value;
                } else {
                    throw new NotImplementedException();
                }
            }

        }

        public float FloatVal { 
            get { 
                if (!isInt) {
                    return _value;
                } else {
                    throw new NotImplementedException();
                }
            } 
            set { 
                if (!isInt) {
                    _value = value;
                } else {
                    throw new NotImplementedException();
                }
            }
        }

    }
    

    public override void Initialize() {
        // Without a Steam interface nothing is set up and Stats stays null.
        if (Steamworks.SteamInterface != null) {

            Stats = Steamworks.SteamInterface.Stats;

            if (!eventsRegistered) {
                Stats.UserStatsReceived += stats_UserStatsReceived;
                Stats.UserStatsStored += stats_UserStatsStored;
                Stats.UserAchievementStored += stats_UserAchievementStored;
                eventsRegistered = true;
            }

            // Runs on every Initialize and replaces the cache with zeros. Until the
            // UserStatsReceived callback fills it, reads of cached ids return 0.
            InitStatValues();

            // The answer arrives asynchronously through stats_UserStatsReceived, not as a return
            // value.
            Stats.RequestCurrentStats();

            Debug.Log("STATS: SteamInterface startup successful, waiting for Stats!");
        } else {
            Debug.LogError("SteamInterface startup failed!");
        }
    }

    private void InitStatValues() {
        // 17 stats are currently in use
        StatValues = new Dictionary<string, StatVal>(17);
        // The constructor overload sets the type: 0f makes a float stat and 0 an int stat. That
        // type must match whether SetStatFloat or SetStatInt is used for the id.
        StatValues.Add("STAT_MUSIC_DUCATS", new StatVal(0f));
        StatValues.Add("STAT_BARGAINING_DUCATS", new StatVal(0f));
        StatValues.Add("STAT_BEGGAR_DUCATS", new StatVal(0f));
        
        StatValues.Add("STAT_VISIT_ORIGINAL_DUNGEONS", new StatVal(0));
        StatValues.Add("STAT_FAILCAROUSE", new StatVal(0));
        StatValues.Add("STAT_PROVISIONS", new StatVal(0));
        StatValues.Add("STAT_SECRETDOOR", new StatVal(0));
        StatValues.Add("STAT_AIBATTLES", new StatVal(0));
        StatValues.Add("STAT_MIRACLES", new StatVal(0));
        StatValues.Add("STAT_WEAPONBROKEN", new StatVal(0));
        StatValues.Add("STAT_LANDJOURNEY", new StatVal(0));
        StatValues.Add("STAT_SEAJOURNEY", new StatVal(0));
        StatValues.Add("STAT_POISON", new StatVal(0));
        StatValues.Add("STAT_LOCKPICK", new StatVal(0));
        StatValues.Add("STAT_SUMMONSKELETON", new StatVal(0));
        StatValues.Add("STAT_SUMMONGHOST", new StatVal(0));
        StatValues.Add("STAT_DONATE_DUCATS", new StatVal(0));
    }

    public override void SetStatInt(string id, int value) {
        // Updated before the Steam call and outside the try, so an unknown id throws to the
        // caller. A Steam failure only logs a warning and leaves the cache changed.
        StatValues[id].IntVal = value;
        try {
            Stats.SetStat(id, value);
        } catch (Exception e) {
            Debug.LogWarning("SteamStats: SetStatInt failed with "+e.Message+", ignoring as noncritical\nStacktrace:" + e.StackTrace);
        }
    }

    public override void SetStatFloat(string id, float value) {
        StatValues[id].FloatVal = value;
        try {
            Stats.SetStat(id, value);
        } catch (Exception e) {
            Debug.LogWarning("SteamStats: SetStatFloat failed with " + e.Message + ", ignoring as noncritical\nStacktrace:" + e.StackTrace);
        }
    }

    public override int GetStatInt(string id) {
        // Cached ids never reach Steam here; after the download the cache is the value returned.
        if (StatValues.ContainsKey(id)) {
            return StatValues[id].IntVal;
        }
        // Only ids outside the cache are asked from Steam, and a failed read throws RPGException
        // rather than returning a default.
        StatsGetStatIntResult result = Stats.GetStatInt(id);
        if(!result.Result) {
            throw new RPGException("Int result returned false.");
        } else {
            return result.IntValue;
        }
    }

    public override float GetStatFloat(string id) {
        if (StatValues.ContainsKey(id)) {
            return StatValues[id].FloatVal;
        }
        StatsGetStatFloatResult result = Stats.GetStatFloat(id);
        if(!result.Result) {
            throw new RPGException("Float result returned false.");
        } else {
            return result.FloatValue;
        }
    }

    public override void StoreStats() {
        Debug.Log("STATS: Sending request to store updated stats.");
        Stats.StoreStats();
    }

    /// <summary>
    /// after initializing the steam wrapper then obtaining access to by SteamInterface.Stats
    /// the stat-charged pears need to be absorbed by the array inside here at least once
    /// to bootstrap these values to the game and also to centralize the management
    /// </summary>
    void stats_UserStatsReceived(UserStatsReceived value) {
        Debug.Log("STATS userstatsreceived: value.GameID: " + value.GameID + "; Steamworks.SteamInterface.AppID: " + Steamworks.SteamInterface.AppID);
        Debug.Log("STATS userstatsreceived: value.Result: " + value.Result);
        // Callbacks for other game ids are ignored.
        if (value.GameID == Steamworks.SteamInterface.AppID) {
            if (value.Result != Result.OK) {
                Debug.LogError("STATS: Failed to download stats.");
                // On a failed download the cache keeps the zeros from InitStatValues.
                return;
            }
            Stats = Steamworks.SteamInterface.Stats;
            int intVal;
            float floatVal;
            // Only the StatVal objects change inside the loop, not the dictionary itself, so
            // enumeration stays valid. A stat that can't be read keeps its previous value.
            foreach (KeyValuePair<string, StatVal> val in StatValues) {
                // The cached type decides which GetStat overload is used, so a float stat is read
                // as a float and written through FloatVal.
                if (val.Value.isInt) {
                    if (! Stats.GetStat(val.Key, out intVal)) {
                        Debug.LogWarning("StatsSteam: Failed to read Int " + val.Key);
                    } else { 
                        val.Value.IntVal = intVal;
                    }
                } else {
                    if (! Stats.GetStat(val.Key, out floatVal)) {
                        Debug.LogWarning("StatsSteam: Failed to read Float " + val.Key);
                    } else { 
                        val.Value.FloatVal = floatVal;
                    }
                }
            }
        }
    }

    void stats_UserStatsStored(UserStatsStored value) {
        // Only reports the outcome of a StoreStats request; the cache is not touched here.
        if(value.GameID == Steamworks.SteamInterface.AppID) {
            if (value.Result == Result.OK) {
                Debug.Log("STATS: Stats saved to the server successfully.");
            } else {
                Debug.LogWarning("Failed to save stats to the server: " + value.ToString() + " / " + value.Result);
            }
        } else {
            Debug.LogWarning("STATS: Received Storestats confirmation for gameid " + value.GameID + " instead of " + Steamworks.SteamInterface.AppID + ".");
        }
    }

    void stats_UserAchievementStored(UserAchievementStored value) {
        if (value.GameID == Steamworks.SteamInterface.AppID) {
            Debug.Log("Achievement Stored: " + value.Name + " " + value.CurrentProgress + "/" + value.MaxProgress);
        }
    }

    public override void SetAchievementUnlocked(string id) {
        // A false result from Steam becomes RPGException, which
        // StatsController.SetAchievementUnlocked catches and logs.
        bool result = Stats.SetAchievement(id);
        if (! result) {
            throw new RPGException("SetAchievement result returned false.");
        }
    }

    public override bool IsAchievementUnlocked(string id) {
        bool unlocked = false;
        // A failed query is reported as locked, so StatsController.SetAchievementUnlocked will go
        // on to set it.
        if(Stats.GetAchievement(id, out unlocked)) {
            return unlocked;
        } else {
            return false;
        }
    }


    public override void SetAchievementProgress(string id, float progress) {
        Debug.LogError("Not yet implemented");
    }

    public override void ShowAchievementProgress(string achid, int cur, int max)
    {
        // The ints are cast to uint. CommunicateProgress only passes counts above zero and below
        // max.
        Stats.IndicateAchievementProgress(achid, (uint)cur, (uint)max);
    }

    public override void ClearStats()
    {
        Stats.ResetAllStats(true);
    }
}
