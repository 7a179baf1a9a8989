namespace Lanvinia
{
    using UnityEngine;

    public class Util
    {
        #region Cross Fading
        /// <summary>
        /// Each call moves the weight by deltaTime/fade_time, so going from 0 to 1 takes about
        /// fade_time seconds; with fade_time 0.5 at 60 fps that is about 0.033 per frame.
        /// </summary>
        public static float CrossFadeUp(float weight, float fade_time)
        {
            //quickly fade in the current weight
            return Mathf.Clamp01(weight + Time.deltaTime / fade_time);
        }

        public static float CrossFadeDown(float weight, float fade_time)
        {
            //quickly fade out the current weight
            return Mathf.Clamp01(weight - Time.deltaTime / fade_time);
        }

        /// <summary>
        /// Fades the target animation over the current.
        /// </summary>
        /// <param name="weight_in">The normalized weight to transition to. Acts like a blend weight.</param>
        /// <param name="weight_out">The inverse of the weight to transition to.  Acts like the decay value of the other clips.  If you have several clips, just pass the sum of their weights.</param>
        /// <param name="fade_time">The amount of time for the transition to complete.</param>
        public static void CrossFade(ref float weight_in, ref float weight_out, float fade_time)
        {
            // Both weights move by the same amount, so their sum stays constant until one of them
            // reaches 0 or 1.
            float factor = Time.deltaTime / fade_time;

            weight_in = Mathf.Clamp01(weight_in + factor);
            weight_out = Mathf.Clamp01(weight_out - factor);
        }
        #endregion
    }
}
