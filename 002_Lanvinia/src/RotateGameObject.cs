/*
 * Spins the object each physics step around world axes, at rates given in degrees per second.
 */
using UnityEngine;

public class RotateGameObject : MonoBehaviour 
{
	public float rot_speed_x;
	public float rot_speed_y;
	public float rot_speed_z;
	public bool local;
	
	void Start()
    {
	}
	
	void FixedUpdate () 
	{
		this.transform.Rotate(Time.fixedDeltaTime * new Vector3(rot_speed_x,rot_speed_y,rot_speed_z), Space.World);
	}
}
