// Stand-in for the ManagedSteam library and its Steamworks glue script: no Steam client is present, so SteamInterface stays null.
using System;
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
}

public class Steamworks : MonoBehaviour
{
	// Set only when a Steam client is running; there is none here.
	public static ManagedSteam.ISteam SteamInterface { get { return null; } }
}
