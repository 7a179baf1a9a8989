using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class SignSwing : MonoBehaviour {
	
	public bool doit = false;
	public bool doingit = false;
	
	/// <summary>
	/// The force is applied every physics step while count is above zero.
	/// </summary>
	public Vector3 force = Vector3.left*10; // force applied to the sign
	public Vector3 location = Vector3.down*1.25f;  // apply force at this location.
	
	// gameplay default delay for wind calcs, in seconds.
	public float defaultDelayMin = 10;
	public float defaultDelayMax = 20;
	
	// angular velocity below which the rigidbody goes to sleep.
	public float sleepAngularVel = 0.0001f;
	
	
	// initial center of mass of the hanging object.
	public Vector3 centerOfMass = Vector3.down*1.25f;
	
	
	Rigidbody sign;
	
	int count = 0;
	
	
	void OnEnable()
	{
		sign = GetComponent<Rigidbody>();
	
		sign.centerOfMass = centerOfMass;
		sign.sleepAngularVelocity = sleepAngularVel;
	
		StartCoroutine(RandomSwing());
	}
	
	
	float[] getDelay()
	{
		float[] minMaxSec = new float[2];
		if (MCP.cp != null)
		{
			switch (MCP.cp.weather.wind)
			{
				case WeatherForecast.Wind.Strong:       minMaxSec[0] = 15; minMaxSec[1] = 30; break;
				case WeatherForecast.Wind.VeryStrong:
				case WeatherForecast.Wind.AlmostGale:   minMaxSec[0] = 10; minMaxSec[1] = 20; break;
				case WeatherForecast.Wind.Gale:
				case WeatherForecast.Wind.Storm:        minMaxSec[0] = 8;  minMaxSec[1] = 15; break;
				default:                                minMaxSec[0] = 5;  minMaxSec[1] = 10; break;
			}
			return minMaxSec;
		}
		else
		{
			minMaxSec[0] = defaultDelayMin;minMaxSec[1] = defaultDelayMax;
			return minMaxSec;
		}
	}
	
	
	int getDuration()
	{
		if (MCP.cp != null)
		{
			// The wind enum index sets the pushes, e.g. index 2 gives 9 FixedUpdate steps of
			// force.
			return ((int)(MCP.cp.weather.wind) + 1)*3;
		} else return 4; // default
	}
	
	
	IEnumerator RandomSwing()
	{
		while(true)
		{
			count = getDuration();
			float [] delay = getDelay();
			// Random.Range with floats includes both ends; stronger wind waits longer between
			// gusts.
			float waitfor = Random.Range(delay[0], delay[1]); 
			Debug.Log("Waiting for "+waitfor+" to apply torque");
			yield return new WaitForSeconds(waitfor);
		}
	}
	
	
	void FixedUpdate()
	{	
		if (doit) {
			doit = false;
			// Manual test trigger from the inspector: 25 steps of force.
			count =	25;
		}
		if (count > 0) {
			doingit = true;
			// apply force at a location of an object (in this case it's the sign)
			sign.AddForceAtPosition (force, location);
			count--;
		} else {
			doingit = false;
		}
	}
}
