// Stand-in for the ManagedSteam library and its Steamworks glue script: a Steam client that is present and answers unpaid
// (no add-on installed unless a test's own call marks one), reports the machine's UI language and keeps stats and achievements in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ManagedSteam.SteamTypes
{
	public enum Result { OK = 1, Fail = 2 }

	public struct AppID
	{
		public readonly ulong Value;
		public AppID(ulong value) { Value = value; }
		public static bool operator ==(AppID a, AppID b) { return a.Value == b.Value; }
		public static bool operator !=(AppID a, AppID b) { return a.Value != b.Value; }
		public override bool Equals(object o) { return o is AppID && ((AppID)o).Value == Value; }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
	}
}

namespace ManagedSteam.CallbackStructures
{
	using ManagedSteam.SteamTypes;

	public struct UserStatsReceived { public AppID GameID; public Result Result; }
	public struct UserStatsStored { public AppID GameID; public Result Result; }
	public struct UserAchievementStored { public AppID GameID; public string Name; public uint CurrentProgress, MaxProgress; }
	public struct StatsGetStatIntResult { public bool Result; public int IntValue; }
	public struct StatsGetStatFloatResult { public bool Result; public float FloatValue; }
}

namespace ManagedSteam
{
	using ManagedSteam.CallbackStructures;
	using ManagedSteam.SteamTypes;

	public interface ISteam
	{
		AppID AppID { get; }
		IApps Apps { get; }
		IStats Stats { get; }
	}

	public interface IApps
	{
		string GetCurrentGameLanguage();
		bool IsDlcInstalled(AppID appID);
	}

	public interface IStats
	{
		event Action<UserStatsReceived> UserStatsReceived;
		event Action<UserStatsStored> UserStatsStored;
		event Action<UserAchievementStored> UserAchievementStored;
		bool RequestCurrentStats();
		bool GetStat(string name, out int data);
		bool GetStat(string name, out float data);
		StatsGetStatIntResult GetStatInt(string name);
		StatsGetStatFloatResult GetStatFloat(string name);
		bool SetStat(string name, int data);
		bool SetStat(string name, float data);
		bool StoreStats();
		bool GetAchievement(string name, out bool achieved);
		bool SetAchievement(string name);
		bool IndicateAchievementProgress(string name, uint currentProgress, uint maxProgress);
		bool ResetAllStats(bool achievementsToo);
	}

	public class SteamClient : ISteam
	{
		// The running app's id: none is given here, so it is 0.
		public AppID AppID { get; }
		public IApps Apps { get; }
		public IStats Stats { get; }
		public SteamClient() { Apps = new SteamApps(); Stats = new SteamStats(this); }
	}

	public class SteamApps : IApps
	{
		// The add-ons the user owns: none, unless a test's own call adds one.
		public readonly HashSet<AppID> installed = new HashSet<AppID>();
		// The English name of the machine's UI language, without its country, in lower case ("german", "english").
		public string GetCurrentGameLanguage() {
			CultureInfo c = CultureInfo.CurrentUICulture;
			while (c.Parent.Name != "") c = c.Parent;
			return c.EnglishName.ToLowerInvariant();
		}
		public bool IsDlcInstalled(AppID appID) { return installed.Contains(appID); }
	}

	// The user's stats and achievements, kept in memory; a stat never set reads 0, as for a new user. The callbacks come at once.
	public class SteamStats : IStats
	{
		readonly ISteam client;
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly HashSet<string> achieved = new HashSet<string>();
		public SteamStats(ISteam client) { this.client = client; }
		public event Action<UserStatsReceived> UserStatsReceived;
		public event Action<UserStatsStored> UserStatsStored;
		public event Action<UserAchievementStored> UserAchievementStored;
		public bool RequestCurrentStats() {
			if (UserStatsReceived != null) UserStatsReceived(new UserStatsReceived { GameID = client.AppID, Result = Result.OK });
			return true;
		}
		public bool GetStat(string name, out int data) { ints.TryGetValue(name, out data); return true; }
		public bool GetStat(string name, out float data) { floats.TryGetValue(name, out data); return true; }
		public StatsGetStatIntResult GetStatInt(string name) { int v; return new StatsGetStatIntResult { Result = GetStat(name, out v), IntValue = v }; }
		public StatsGetStatFloatResult GetStatFloat(string name) { float v; return new StatsGetStatFloatResult { Result = GetStat(name, out v), FloatValue = v }; }
		public bool SetStat(string name, int data) { ints[name] = data; return true; }
		public bool SetStat(string name, float data) { floats[name] = data; return true; }
		public bool StoreStats() {
			if (UserStatsStored != null) UserStatsStored(new UserStatsStored { GameID = client.AppID, Result = Result.OK });
			return true;
		}
		public bool GetAchievement(string name, out bool achieved) { achieved = this.achieved.Contains(name); return true; }
		public bool SetAchievement(string name) { achieved.Add(name); return IndicateAchievementProgress(name, 0, 0); }
		public bool IndicateAchievementProgress(string name, uint currentProgress, uint maxProgress) {
			if (UserAchievementStored != null) UserAchievementStored(new UserAchievementStored { GameID = client.AppID, Name = name, CurrentProgress = currentProgress, MaxProgress = maxProgress });
			return true;
		}
		public bool ResetAllStats(bool achievementsToo) {
			ints.Clear();
			floats.Clear();
			if (achievementsToo) achieved.Clear();
			return true;
		}
	}
}

public class Steamworks : MonoBehaviour
{
	// The Steam client, present from the start as when the game is started from Steam.
	public static ManagedSteam.ISteam SteamInterface { get; } = new ManagedSteam.SteamClient();
}
