using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;
using Xunit;

public class SteamTests {
	// An inside scene as its level brings it: tagged for MCP to find, naming the add-on it needs (0: none). True if MCP opened it.
	static bool LoadScene(string name, int requiredid) {
		GameObject scene = new GameObject(name) { tag = "InsideScene" };
		scene.AddComponent<InsideScene>().requiredid = requiredid;
		bool opened = false;
		MCP.mInst.StartCoroutine(MCP.mInst.LoadHouseSubscene(name, () => opened = true));
		for (int i = 0; i < 10; i++) Engine.Frame();
		return opened && MCP.mInst.insideScenes.ContainsKey(name);
	}

	[Fact]
	public void AnAddOnSceneIsRefusedUnlessItsAddOnIsInstalled() {
		TestGame.Start();
		Assert.True(LoadScene("steam_base", 0));
		SteamApps apps = (SteamApps)Steamworks.SteamInterface.Apps;
		apps.installed.Add(new AppID(4712));
		Assert.True(LoadScene("steam_owned", 4712));
		apps.installed.Remove(new AppID(4712));
		Assert.False(LoadScene("steam_addon", 4711));
	}

	[Fact]
	public void AnAchievementTheGameSetsReachesTheStore() {
		TestGame.Start();
		bool achieved;
		MCP.mInst.StatsController.SetAchievementUnlocked("ACH_TRAP");
		Assert.True(Steamworks.SteamInterface.Stats.GetAchievement("ACH_TRAP", out achieved));
		Assert.True(achieved);
	}
}
