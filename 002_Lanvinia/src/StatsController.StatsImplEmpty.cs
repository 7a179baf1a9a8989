/*
 * Stands in for a statistics backend that does nothing. Every call only writes a Debug.Log line,
 * the setters and the store call discard their input, and the getters return fixed values.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class StatsImplEmpty : AbstractStatsImplementation {

    public override void Initialize() {
        // nothing to do.
        Debug.Log("StatsImplEmpty.Initialize()");
    }

    public override void SetStatInt(string id, int value) {
        Debug.Log("StatsImplEmpty.SetStatInt()");
    }

    public override void SetStatFloat(string id, float value) {
        Debug.Log("StatsImplEmpty.SetStatFloat()");
    }

    public override void ClearStats() {
        Debug.Log("StatsImplEmpty.ClearStats()");
    }


    public override int GetStatInt(string id) {
        Debug.Log("StatsImplEmpty.GetStatInt()");
        // Always zero, so StatsController.IncrementStatInt on this backend returns just the
        // increment, e.g. 0 + 1 = 1, on every call.
        return 0;
    }

    public override float GetStatFloat(string id) {
        Debug.Log("StatsImplEmpty.GetStatFloat()");
        return 0;
    }

    public override void StoreStats() {
        Debug.Log("StatsImplEmpty.StoreStats()");
        // nothing.
    }

    public override void SetAchievementUnlocked(string id) {
        Debug.Log("StatsImplEmpty.SetAchievementUnlocked()");
    }

    /// <summary>
    /// Reports every achievement as unlocked, so StatsController.SetAchievementUnlocked always
    /// takes its "already unlocked" branch and never calls SetAchievementUnlocked here.
    /// </summary>
    public override bool IsAchievementUnlocked(string id) {
        Debug.Log("StatsImplEmpty.IsAchievementUnlocked()");
        // nothing.
        return true;
    }

    public override void SetAchievementProgress(string id, float progress) {
        Debug.Log("StatsImplEmpty.SetAchievementProgress()");
        // nothing.
    }

    public override void ShowAchievementProgress(string achid, int cur, int max) {
        Debug.Log("StatsImplEmpty.ShowAchievementProgress()");
    }
}
