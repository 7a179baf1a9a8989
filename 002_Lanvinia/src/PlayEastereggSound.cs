/*
 * On click, stops ambient music, plays this object's AudioSource and, when an achievement key is
 * set and MCP exists, unlocks that achievement.
 */
using UnityEngine;

public class PlayEastereggSound : MonoBehaviour {
    
    public string achievementString;
    void OnClick() {
        MusicControl.StopAmbient();
        this.audio.Play();
        if(!string.IsNullOrEmpty(achievementString) && MCP.mInst != null) {
            MCP.mInst.StatsController.SetAchievementUnlocked(achievementString);
        }
    }
}
