/*
 * Writes a frame rate to fpsLabel every frequency seconds from a coroutine that loops forever.
 */
using UnityEngine;
using System.Collections;

public class FPSCounter : MonoBehaviour
{
    public UILabel fpsLabel;
    public float frequency = 0.5F;
    public int FramesPerSec { get; protected set; }
 
    private void Start()
    {
        StartCoroutine(FPS());
    }
 
    private IEnumerator FPS()
    {
        for (;;){
            // Capture frame-per-second
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(frequency);
            // Measured on the unscaled clock, so the rate reflects real time even though the wait
            // follows scaled time.
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;
 
            // Display it
            FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);
            fpsLabel.text = FramesPerSec.ToString() + " fps";
         }
    }
}
