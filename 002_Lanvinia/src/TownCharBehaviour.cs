using UnityEngine;

/// <summary>
/// Also runs in the editor, so the walker moves without play mode.
/// </summary>
[ExecuteInEditMode ()]
public class TownCharBehaviour : MonoBehaviour {

	private float rotationSpeed = 45;	

	//iTween path componenet to get the path points
	private iTweenPath pt;
    
	private CharacterMotor motor;
	
	//the index of the current waypoint
	private int currentWP;

	public bool initialized;
    
	// Use this for initialization
	void Start () {
		motor = gameObject.GetComponent<CharacterMotor>();
	    pt = GetComponent<iTweenPath>();

		
	}
    
	// Update is called once per frame
	void Update () {	
		// Start is retried each frame until both components exist; until then nothing moves.
		if (motor == null || pt == null) {
			Start ();
		}
		
		if (motor == null || pt == null) {
			return;
		}
		
		float facing = facingToDestination(pt.nodes[currentWP]);
		float rotationAmount = rotationSpeed;
		float rotationSpeedFactor = Mathf.Sign(facing) * rotationAmount * Time.deltaTime;
        
		// Wait with facing, if waypoint is very close to the new one, do not "over-turn".
		if (Mathf.Abs(facing) < Mathf.Abs(rotationSpeedFactor))
		{
		    rotationSpeedFactor = facing;
		}
		
		//update rotation
		transform.Rotate(Vector3.up, rotationSpeedFactor);
		
		
		//update the waypoint
		checkWaypointReached();
		
		// The motor always moves forward along the current facing, so the path is followed by
		// steering alone.
		Vector3 forward = transform.rotation*Vector3.forward;
		
		motor.inputMoveDirection = forward;
		
		motor.inputJump = false;
	}
    
	//the angle in degrees between the npc's facing and the vector from the npc pos to the waypoint
	//if dest point is in front of the npc then facing is between -180 and 180
	//if dest point is behind then npc needs to turn by at least -180 deg
	float facingToDestination(Vector3 dest) {
		Vector3 target = transform.localRotation * Vector3.forward * -1;
		Vector3 direction = transform.position - new Vector3(dest.x * 1, transform.localPosition.y, dest.z * 1);
		
		Quaternion targetRotation = Quaternion.identity;
		targetRotation.SetFromToRotation(direction,target);
		float facing = targetRotation.eulerAngles.y;
		
		// Maps the 0..360 euler angle to a signed turn, e.g. 30 gives -30 and 300 gives 60.
		if (facing < 180) {
			return -facing;
		} else {
			return 360 - facing;
		}
	}
    
	//change the current waypoint if close enough
	void checkWaypointReached() {
		Vector3 currentWaypoint = new Vector3(pt.nodes[currentWP].x, transform.position.y, pt.nodes[currentWP].z);
		
		Vector3 posDiff = transform.position - currentWaypoint;
		
		//if close to waypoint
		//sqrMagnitude is the distance squared
		if (posDiff.sqrMagnitude < 1) {
			currentWP += 1;
		}
		
		//back to first waypoint
		if (currentWP >= pt.nodes.Count) {
			currentWP = 0;
		}
	}
}
