using UnityEngine;
using Lanvinia;


[RequireComponent(typeof(Animator))]


public class StandardLocomotionControlScript : MonoBehaviour {
	
	[System.NonSerialized]
	private Animator anim;							// Reference to the animator component.
	
	private AnimatorStateInfo currentBaseState;		// Information about the base layer of the animator cached.

	/// <summary>
	/// Hash of state "idle" in the "Idle" layer, compared below with the current state of layer 0.
	/// </summary>
	static int idleState = Animator.StringToHash("Idle.idle");
	
	/// <summary>
	/// Seconds spent in the idle state. Every 5 seconds it restarts and the idle variant flips.
	/// </summary>
	public float I_Counter = 1.0f;
	/// <summary>
	/// Selects the idle variant. Only the values 1 and 2 are switched; any other value never
	/// changes.
	/// </summary>
	public int I_Switcher = 1;
	
	public float animSpeed = 1.0f;				// a public setting for overall animator animation speed
	public float lookSmoother = 3.0f;			// a smoothing setting for camera motion
	
	void Start ()
	{
		// initialising reference variables
		anim = GetComponent<Animator>();
	}
	
	/// <summary>
	/// Parameters are pushed before the counter is updated, so this step sends the previous
	/// IdleCounter. The reset paths push it again. Run moves 0.05 per fixed step toward its target,
	/// so it takes about 20 steps (0.4 s at a 0.02 s step) to go from 0 to 1.
	/// </summary>
	void FixedUpdate ()
	{
		float h = Input.GetAxis("Horizontal");			// setup h variable as our horizontal input axis
		float v = Input.GetAxis("Vertical");				// setup v variables as our vertical input axis


		anim.SetFloat("Speed", v);							// set our animator's float parameter 'Speed' equal to the vertical input axis				
		anim.SetFloat("Direction", h); 						// set our animator's float parameter 'Direction' equal to the horizontal input axis		
		anim.SetFloat("IdleCounter", I_Counter);
		anim.speed = animSpeed;								// set the speed of our animator to the public variable 'animSpeed'
		
		// get the current state
        currentBaseState = anim.GetCurrentAnimatorStateInfo(0);
		
		// increment our idle_counter
		I_Counter = I_Counter + Time.fixedDeltaTime;
		
		// if we are not in the idle state
		if(currentBaseState.nameHash != idleState)
		{  
			// reset the counter
			I_Counter = 0.0f;
			// Any state other than idle holds the counter at zero, so the 5-second timer starts
			// fresh each time idle is entered.
			anim.SetFloat("IdleCounter", I_Counter);
		}

		// if we are in the idle state
		if(currentBaseState.nameHash == idleState)
		{
			// if our counter is greater than 5 and we are playing animation 1
			if((I_Switcher == 1) & (I_Counter > 5.0f))
			{
				// reset our counter
				I_Counter = 0.0f;
				anim.SetFloat("IdleCounter", I_Counter);
				// switch to animation 2
				I_Switcher = 2;
				anim.SetInteger("IdleSwitcher", I_Switcher);
			}
			// else our counter is greater than 5 and we are playing animation 2
			else if((I_Switcher == 2) & (I_Counter > 5.0f))
			{
				// reset our counter
				I_Counter = 0.0f;
				anim.SetFloat("IdleCounter", I_Counter);
				// switch to animation 1
				I_Switcher = 1;
				anim.SetInteger("IdleSwitcher", I_Switcher);
			}
		}
        
		
		// if our Run button is pressed
		if(Input.GetButton("LShift") && anim.GetFloat("Run") < 1.0f)
		{	
			// make sure the 'Run' value is increasing over time for a smooth animation transition
			anim.SetFloat("Run", anim.GetFloat("Run") + 0.05f);
		}
				
		// if our Run button is not pressed
		else if(!Input.GetButton("LShift") && anim.GetFloat("Run") > 0.0f)
		{
			// make sure the 'Run' value is decreasing over time for a smooth animation transition
			anim.SetFloat("Run", anim.GetFloat("Run") - 0.05f);
		}
        
        


        
    }
}
