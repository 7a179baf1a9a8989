/*
 * Plays the attached audio when a collider with a Camera in its children enters this trigger, then
 * blocks replays until a cooldown runs out; plays are also ignored for five frames after Awake.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Collider))]
public class TriggeredAudio : MonoBehaviour {

    /// <summary>
    /// Remaining cooldown in seconds, counted down by Update and reset to minDelayBetweenPlays on
    /// each play.
    /// </summary>
    public float notPlaying = 0;
    public int minDelayBetweenPlays = 60;
    private int awakeFrameDelay = 0;

    //Debug Functions
    public bool drawCollider = true;
    public Color colliderColor = new Color(0.1f, 1.0f, 0.1f, 0.25f);

    void Start() {
        // Forces the collider into trigger mode so OnTriggerEnter fires.
        if (!collider.isTrigger) {
            collider.isTrigger = true;
        }
    }

    void Awake() {
        awakeFrameDelay = 5;
    }

    void Update() {
        //Frame Counters
        if (notPlaying > 0) {
            notPlaying -= Time.deltaTime;
        }
        if (awakeFrameDelay > 0) {
            awakeFrameDelay--;
        }
    }

    void OnTriggerEnter(Collider other) {
        if (awakeFrameDelay > 0) { return; }
        if (notPlaying <= 0 && other.GetComponentInChildren<Camera>() != null) {
            Debug.Log("Playing Sound " + name + " at Location " + transform.position.ToString(), this);
            //Audio Trigger
            notPlaying = minDelayBetweenPlays;
            audio.Play();
        }
    }

    void OnDrawGizmos() {//Debug Code
        if (drawCollider) {
            Gizmos.color = colliderColor;
            // Only sphere colliders get a gizmo; other shapes draw nothing.
            if (collider is SphereCollider) {
                SphereCollider colr = collider as SphereCollider;
                Gizmos.DrawSphere(transform.position + colr.center, colr.radius);
            }
        }
    }
}
