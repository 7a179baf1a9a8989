// Stand-in for Unity Standard Assets character and camera scripts (CharacterMotor, MouseOrbit, SmoothFollowCS).
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
	public class CharacterMotorMovement
	{
		public float maxForwardSpeed = 3f, maxSidewaysSpeed = 2f, maxGroundAcceleration = 30f;
		public Vector3 velocity;
	}

	CharacterMotorMovement mMovement;
	public CharacterMotorMovement movement { get { return mMovement ?? (mMovement = new CharacterMotorMovement()); } }
	public Vector3 inputMoveDirection = Vector3.zero;
	/// <summary>
	/// Never read, so this motor does not jump, unlike the Standard Assets CharacterMotor.
	/// </summary>
	public bool inputJump;

	public void SetVelocity(Vector3 velocity) { movement.velocity = velocity; }

	// Accelerates toward the wanted velocity and moves by it (through the CharacterController when there is one).
	void Update()
	{
		Vector3 want = inputMoveDirection * Mathf.Max(movement.maxForwardSpeed, movement.maxSidewaysSpeed);
		Vector3 diff = want - movement.velocity;
		float step = movement.maxGroundAcceleration * Time.deltaTime;
		movement.velocity = diff.magnitude <= step ? want : movement.velocity + diff.normalized * step;
		CharacterController cc = GetComponent<CharacterController>();
		if (cc != null) cc.SimpleMove(movement.velocity);
		else transform.position += movement.velocity * Time.deltaTime;
	}
}

public class MouseOrbit : MonoBehaviour
{
	public Transform target;
	public float distance = 10f;

	/// <summary>
	/// Reads no mouse input, unlike Standard Assets' MouseOrbit; the camera only holds its distance
	/// behind its own facing.
	/// </summary>
	void LateUpdate()
	{
		if (target != null) transform.position = target.position - transform.rotation * Vector3.forward * distance;
	}
}

public class SmoothFollowCS : MonoBehaviour
{
	public Transform target;
	public float distance = 10f, height = 5f;

	void LateUpdate()
	{
		if (target == null) return;
		transform.position = target.position - target.forward * distance + Vector3.up * height;
		transform.LookAt(target);
	}
}
