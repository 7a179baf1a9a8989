/*
 * Moves the camera a share of the way toward the target's position and facing on each physics
 * step.
 */
using UnityEngine;
public class ThirdPersonCamera : MonoBehaviour
{
	public Transform target;

	const float smooth = 3.0f;
	
	void FixedUpdate () {
		// In FixedUpdate, deltaTime is the fixed step. At 0.02 s the camera closes 6% of the
		// remaining gap on each step.
		transform.position = Vector3.Lerp(transform.position, target.position, Time.deltaTime * smooth);
		transform.forward = Vector3.Lerp(transform.forward, target.forward, Time.deltaTime * smooth);
	}
}
