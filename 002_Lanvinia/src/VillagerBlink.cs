/*
 * Makes eyes blink by animating one named blend shape on several renderers. Update counts down a
 * random interval between blinkIntervalMin and blinkIntervalMax. HandleBlinking then ramps the
 * weight from blinkOriginal to blinkTarget over half of blinkTotalDuration and back over the other
 * half. Blend-shape indices are looked up once in Start, so a later change to blinkBlendshapeName
 * has no effect until Start runs again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VillagerBlink : MonoBehaviour {

    public string blinkBlendshapeName = "eyes_blink";
    public SkinnedMeshRenderer[] blinkObject;

    public float blinkTarget = 100;
    public float blinkOriginal = 0f;
    public float blinkTotalDuration = 0.18f;
    public float blinkIntervalMin = 4;
    public float blinkIntervalMax = 8;
    public bool fill;

    private float nextBlink;
    private bool blinkRunning;
    private bool blinkClosing;
    private float blinkElapsed;
    private int[] blinkIndex;
    private float blinkOneDirection;

    void Start() {
        blinkRunning = false;
        nextBlink = Random.Range(blinkIntervalMin, blinkIntervalMax);
        FindBlinkIndex();
    }

    /// <summary>
    /// An empty renderer list disables the component; a renderer whose mesh lacks the shape is
    /// stored as -1 and skipped while blinking.
    /// </summary>
    void FindBlinkIndex() {
        if (blinkObject.Length == 0) {
            enabled = false;
            return;
        }
        blinkIndex = new int[blinkObject.Length];
        for(int i = 0; i < blinkObject.Length; i++) {
            int blinkIndex_ = -1;
            Mesh m = blinkObject[i].sharedMesh;
            for (int j = 0; j < m.blendShapeCount; j++) {
                if (m.GetBlendShapeName(j) == blinkBlendshapeName) {
                    blinkIndex_ = j; break;
                }
            }
            blinkIndex[i] = blinkIndex_;
        }
    }

    void Update() {
        if(blinkRunning) {
            HandleBlinking();
        } else {
            // The countdown pauses while a blink runs, so each interval is measured from the end
            // of one blink to the start of the next.
            nextBlink -= Time.deltaTime;
            if(nextBlink <= 0) {
                nextBlink = Random.Range(blinkIntervalMin, blinkIntervalMax);
                StartBlinking();
            }
        }
    }

    void StartBlinking () {
        blinkRunning = true;
        blinkElapsed = 0;
        blinkOneDirection = blinkTotalDuration / 2.0f;
    }

    /// <summary>
    /// Example with the default 0.18 s: at 0.045 s the weight is 50 while closing, at 0.135 s it is
    /// 50 again while opening, and past 0.18 s it snaps to blinkOriginal and the blink ends.
    /// </summary>
    void HandleBlinking() {
        blinkElapsed += Time.deltaTime;
        float f;
        if(blinkElapsed <= blinkOneDirection) {
            f = Mathf.Lerp(blinkOriginal, blinkTarget, blinkElapsed / blinkOneDirection);
        } else if(blinkElapsed <= blinkTotalDuration) {
            f = Mathf.Lerp(blinkTarget, blinkOriginal, (blinkElapsed - blinkOneDirection) / blinkOneDirection);
        } else {
            f = blinkOriginal;
            blinkRunning = false;
        }
        for (int i = 0; i < blinkObject.Length; i++) {
            if (blinkIndex[i] != -1) {
                blinkObject[i].SetBlendShapeWeight(blinkIndex[i], f);
            }
        }
    }
}
