/*
 * Drives a dungeon dragon's animation by state: it sleeps from the start, rise plays the rising
 * clip with idle queued after it, force jumps straight to idle, and gone hides it.
 */
using UnityEngine;

public class CaveDragon : DungeonInteractionObject {
    public AnimationClip sleep, rise, idle;

    void Start() {
        animation.Play(sleep.name);
    }

    public override void setState(string newstate) {
        Debug.Log("Setting Cavedragon new state to " + newstate);
        if (newstate == "force") {
            animation.Play(idle.name, PlayMode.StopSameLayer);
            return;
        }

        if (newstate == "rise") {
            animation.Play(rise.name);
            animation.PlayQueued(idle.name);
            return;
        }

        if (newstate == "gone") {
            gameObject.SetActive(false);
            return;
        }
    }
}
