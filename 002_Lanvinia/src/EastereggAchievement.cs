/*
 * A click unlocks the configured achievement through MCP's stats controller when both are present.
 * Hovering shows a tooltip.
 */
using UnityEngine;

    public class EastereggAchievement : MonoBehaviour {
        public string achievementString;
        void OnClick() {
            if(!string.IsNullOrEmpty(achievementString) && MCP.mInst!=null) {
                MCP.mInst.StatsController.SetAchievementUnlocked(achievementString);
            }
            // Logged on every click, even when nothing was unlocked.
            Debug.Log("Found Memorial, Achievement "+achievementString);
        }
        void OnTooltip(bool isIn) {
            if(isIn) {
                UICraftyTooltip.ShowText("clickme", string.Empty);
            } else {
                UICraftyTooltip.ShowText(null, string.Empty);
            }
        }

    }
