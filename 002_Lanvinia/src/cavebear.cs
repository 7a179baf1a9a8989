/*
 * Animates a cave bear in a dungeon. It idles at half speed until a script sets the state roar; it
 * then rises and roars with sound while player movement is locked, calls the location script's
 * OnBearComplete, lies down and is hidden. The state force hides it at once.
 */
using System.Collections;
using UnityEngine;

public class CaveBear : DungeonInteractionObject {
    public AnimationClip idle;
    public AnimationClip rise;
    public AnimationClip roar;
    public AnimationClip down;

    void Start() {
        animation[idle.name].speed = 0.5f;
        animation[rise.name].speed = 0.5f;
        animation[roar.name].speed = 0.5f;
        animation[down.name].speed = 0.5f;
        animation.Play(idle.name);
    }

    IEnumerator PlayRoar() {
        MCP.lockMovementScene = true;
        animation.Play(rise.name, PlayMode.StopSameLayer);
        // Waits the clip length divided by its speed, which is the real play time: a 2 s clip at
        // 0.5 speed takes 4 s.
        yield return new WaitForSeconds(animation[rise.name].length / animation[rise.name].speed);
        animation.Play(roar.name, PlayMode.StopSameLayer);
        audio.Play();
        yield return new WaitForSeconds(animation[roar.name].length / animation[roar.name].speed);
        MCP.mInst.currentLocation.engine.CallGlobalFunction("OnBearComplete");
        MCP.lockMovementScene = false;
        animation.Play(down.name, PlayMode.StopSameLayer);
        yield return new WaitForSeconds(animation[down.name].length / animation[roar.name].speed);
        gameObject.SetActive(false);
    }
    public override void setState(string newstate) {
        if (newstate == "force") {
            gameObject.SetActive(false);
            return;
        }

        if (newstate == "roar")
            StartCoroutine(PlayRoar());
    }
}
