/*
 * Moves this object's local position along one chosen axis in a sine wave around a fixed midpoint,
 * with the swing scaled by a 0 to 1 bobbing strength. At zero strength the wave restarts and the
 * axis rests at the midpoint.
 */
using UnityEngine;

public class BobCamera : MonoBehaviour {

	private float timer = 0.0f;
	public float bobbingSpeed = 0.18f;
	public float bobbingAmount = 0.2f;
	public float midpoint = 2.0f;
    public float bobbingEffect =0.0f;
    public enum Axis {x, y, z};
    private Transform t;
    public Axis axis = Axis.y;

	void Start(){
        t = transform;

	}

    void setBobbingEffect(float val)
    {
        val = Mathf.Clamp(val, 0.0f, 1.0f);
        bobbingEffect = val;
    }

	void FixedUpdate () {

		float waveslice = 0.0f;
		float theAxis = midpoint;
        Vector3 tmpPos = t.localPosition;

		if (bobbingEffect == 0.0f) {
			timer = 0.0f;
		} else {

			waveslice = Mathf.Sin (timer);
			// The sine is sampled before the timer advances, so the first step after a restart
			// gives sin(0) = 0; at 0.18 per step, one cycle takes about 35 fixed steps.
			timer = timer + bobbingSpeed;

			// Subtracting one period keeps the timer within a single cycle, so it doesn't grow
			// without bound.
			if (timer > (Mathf.PI * 2.0f)) {
				timer = timer - (Mathf.PI * 2.0f);
			}

		}

		if (waveslice != 0) {
			float translateChange = waveslice * bobbingAmount;
			float totalAxes = Mathf.Clamp (bobbingEffect, 0.0f, 1.0f);
			translateChange = totalAxes * translateChange;
			theAxis = midpoint + translateChange;
		}

        // Only the chosen component is replaced, with an absolute value; with the defaults at full
        // strength it spans 1.8 to 2.2.
        switch (axis)
        {
            case Axis.x:
                tmpPos.x = theAxis;
                break;
            case Axis.y:
                tmpPos.y = theAxis;
                break;
            case Axis.z:
                tmpPos.z = theAxis;

                break;

        }

        t.localPosition = tmpPos;
		
	}

}
