/*
 * Each frame, this drives the persistent player body from keyboard input and keeps the party
 * camera's pitch following the ground ahead. Update either freezes movement while MCP reports a
 * lock, UI focus or no permission to move, or it sets speed caps, motion blur, strafing or
 * turning, head bobbing, footstep state and the motor's input direction. That input is cancelled
 * when a step would end over water. LateUpdate then tilts the camera from a downward ray cast
 * ahead of the body. A coroutine started in OnEnable reports position and heading to MCP.cp every
 * half second and reveals map fog. The static cic lets other code read and set mouse look.
 */
using UnityEngine;


public class CraftyInputController : MonoBehaviour
{
	private CharacterMotor motor;
	private CharacterController cc;
	private CraftyMouseLook ml1;
	private CraftyMouseLook ml2;
	private Transform mtrans;

	public float ccSkinWidth = 0.03f;
	public float slopeDetectionDistance = 0.34f;

	public float rotationSpeed;
	public bool strafeActive;
	public bool adsiniMouselook;
	public bool runMotionBlur;

	public float runSpeed = 10f;
	public float walkSpeed = 4f;

	public float slopeDelta = -5f;

	private MotionBlur mb = null;


	private int waterlayer;

	public static CraftyInputController cic;

	void Start()
	{
		cic = this;
		motor = GetComponent<CharacterMotor>();
		cc = GetComponent<CharacterController>();
		ml1 = GetComponent<CraftyMouseLook>();
		mtrans = transform;
		// The player object is kept across scene loads.
		DontDestroyOnLoad(gameObject);



		waterlayer = (LayerMask.NameToLayer("Water"));


		// Preferences are stored as 0/1 ints and default to off. The exception is run blur, whose
		// default comes from GlobalSettings.sys when that exists.
		strafeActive = PlayerPrefs.GetInt("strafeActive", 0) == 1;
		adsiniMouselook = PlayerPrefs.GetInt("mouselook_adsini", 0) == 1;
        if (PRIVIVAN.Model.GlobalSettings.sys == null)
            runMotionBlur = PlayerPrefs.GetInt("camera_runblur", 0) == 1;
        else
            runMotionBlur = PlayerPrefs.GetInt("camera_runblur", PRIVIVAN.Model.GlobalSettings.sys.runMotionBlur ? 1 : 0) == 1;
	}

	void OnEnable()
	{
		mtrans = transform;
		// OnEnable runs before Start, so mtrans is also set here for the coroutine, which restarts
		// on every enable.
		StartCoroutine(UpdatePartyPosition());
	}

	Vector3 update_movement;
	void Update()
	{
		if (MCP.mInst == null)
			return;

		if (motor == null)
			Start();
		if (motor == null)
			return;

		// Any of these conditions turns look off and zeroes input. Bobbing and footsteps stop only
		// for locks or when MCP.cp.ap cannot move, not for UI text focus alone.
		if (MCP.lockMovement || MCP.lockMovementScene || UICamera.inputHasFocus || !MCP.canMove)
		{
			if (ml1.enabled)
				toggleMouselook();

			bool mlk = (MCP.lockMovement || MCP.lockMovementScene || UICamera.inputHasFocus);

			motor.inputMoveDirection = Vector3.zero;
			motor.inputJump = false;

			if (MCP.lockMovement || MCP.lockMovementScene || !MCP.cp.ap.canMove)
			{
				MCP.mInst.partycam.BroadcastMessage("setBobbingEffect", 0f, SendMessageOptions.DontRequireReceiver);
				FootstepSoundControl.moving = 0;
			}

			// The warning fires only when MCP.canMove alone blocks movement, and it repeats every
			// frame while the vertical axis is non-zero.
			if( !MCP.canMove && !mlk && Input.GetAxis ("Vertical") != 0)
			{
				MCP.warnCantMove ();
			}

			return;
		}

		Vector3 movdir;
		bool isRunning = false;

		//Running
		if (Input.GetButton("runModifier"))
		{
			// The blur component is fetched when running starts and released when the key is let
			// go; a non-null mb marks blur that this code turned on.
			if (mb == null && runMotionBlur)
			{
				mb = (MCP.mInst.partycam.GetComponent<MotionBlur>());
				mb.enabled = true;
			}

			motor.movement.maxForwardSpeed = runSpeed;
			motor.movement.maxSidewaysSpeed = runSpeed;

			isRunning = true;
		}
		else
		{
			if (mb != null)
			{
				mb.enabled = false;
				mb = null;
			}

			motor.movement.maxForwardSpeed = walkSpeed;
			motor.movement.maxSidewaysSpeed = walkSpeed;
		}

		//Strafing
		if (Input.GetButtonDown("strafeToggle"))
		{
			strafeActive = !strafeActive;
			PlayerPrefs.SetInt("strafeActive", strafeActive ? 1 : 0);
		}

		if (strafeActive)
		{
			movdir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
		}
		else
		{
			movdir = new Vector3(0, 0, Input.GetAxis("Vertical"));
			float turnamount = Input.GetAxis("Horizontal") * rotationSpeed * Time.deltaTime;
			mtrans.Rotate(Vector3.up * turnamount);
		}

		// Magnitude is squared after clamping, so for example (0.5,0,0.5) becomes a length-0.5
		// move, and diagonals are capped at length 1.
		if (movdir != Vector3.zero)
		{
			float mag = movdir.magnitude;
			movdir = movdir / mag;
			mag = Mathf.Min(1f, mag);
			mag = mag * mag;
			movdir = movdir * mag;
		}

		if (MCP.mInst.partycam != null)
			MCP.mInst.partycam.BroadcastMessage("setBobbingEffect", Mathf.Abs(Input.GetAxis("Vertical")));

		if (Input.GetButtonDown("toggleMouselook"))
		{
			toggleMouselook();
		}
		// With adsiniMouselook on, look works as hold-to-look: pressing the button turns it on and
		// releasing turns it off.
		if (Input.GetButtonUp("toggleMouselook")
			&& adsiniMouselook && ml1.enabled)
		{
			toggleMouselook();
		}



		// After squaring, sqrMagnitude equals the raw length to the fourth power, so raw input
		// shorter than about 0.56 counts as standing still. Running footsteps need forward motion.
		if (movdir.sqrMagnitude <= 0.1f)
		{
			FootstepSoundControl.moving = 0;
		}
		else  if (isRunning && movdir.z > 0f)
		{
			FootstepSoundControl.moving = 2;
		}
		else
		{
			FootstepSoundControl.moving = 1;
		}

		update_movement = mtrans.rotation * movdir;

		// When water lies one move ahead, the motor is pushed back and the move is cancelled.
		if (hasWater(update_movement))
		{
			motor.SetVelocity(update_movement * -1f);
			update_movement = Vector3.zero;
		}

		motor.inputMoveDirection = update_movement;
		motor.inputJump = false;




	}

	bool hasWater(Vector3 deltapos)
	{
		Vector3 pos = mtrans.position + deltapos;

		Ray ray = new Ray(pos, Vector3.down);

		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, 4f))
		{
			if (hit.collider.gameObject.layer == waterlayer)
			{
				Debug.DrawRay(ray.origin, ray.direction.normalized * hit.distance, Color.blue, 10f);
				return true;
			}
		}

		return false;
	}


	/// <summary>
	/// This runs while the component is enabled and skips updates during locks. Fog is revealed
	/// when the dungeon light flag is on or the current location is not a DungeonView.
	/// </summary>
	private System.Collections.IEnumerator UpdatePartyPosition()
	{
		while (true)
		{
			if (MCP.cp != null && !MCP.lockMovement && !MCP.lockMovementScene)
			{
				MCP.cp.setLocation(mtrans.position, mtrans.rotation.eulerAngles.y);

				if (DungeonLightControl.haslight || !(MCP.mInst.currentLocation is DungeonView))
				{
					MCP.mInst.mapsys.RevealFogOfWarAtPoint(mtrans.position);
				}
			}

			yield return new WaitForSeconds(0.5f);
		}
	}

	void LateUpdate()
	{
		//Slope Detection Fix Code
		if (MCP.mInst.partycam != null)
		{
			// This is skipped while ml2 is enabled, so mouse look keeps control of pitch.
			if (ml2 == null || !ml2.enabled)
			{
				Vector3 pos = mtrans.position + mtrans.rotation * Vector3.forward * slopeDetectionDistance;
				Ray ray = new Ray(pos, Vector3.down);

				RaycastHit hit;
				float newtilt = slopeDelta;
				Quaternion q = MCP.mInst.partycam.transform.rotation;
				Vector3 oldeulerangles = q.eulerAngles;
				int mask = (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("PropsBig")) | (1 << LayerMask.NameToLayer("Default"))
					| (1 << LayerMask.NameToLayer("Rocks")) | (1 << LayerMask.NameToLayer("TownHouse")) | (1 << LayerMask.NameToLayer("DungeonFloor"));
				if (Physics.Raycast(ray, out hit, 2f, mask))
				{
					Debug.DrawRay(ray.origin, ray.direction.normalized * hit.distance);
					// The hit distance minus half the controller height plus skin gives how far
					// the ground ahead lies below foot level. The tilt is atan(height /
					// slopeDetectionDistance) in degrees plus slopeDelta. For example, a height of
					// 0.34 at distance 0.34 gives 45 - 5 = 40 degrees, pitching the view down.
					// With no hit, the tilt stays at slopeDelta.
					float height = hit.distance - (cc.height / 2 + ccSkinWidth);
					newtilt = Mathf.Rad2Deg * Mathf.Atan(height / slopeDetectionDistance) + slopeDelta;

				}
				else
				{
					Debug.DrawRay(ray.origin, ray.direction.normalized * 2f, Color.red);
				}

				if (oldeulerangles.x != newtilt)
				{
					Quaternion qr = Quaternion.identity;
					qr.eulerAngles = new Vector3(newtilt, q.eulerAngles.y, q.eulerAngles.z);
					// The camera eases toward the target by a Time.deltaTime fraction each frame
					// instead of snapping.
					q = Quaternion.Slerp(q, qr, Time.deltaTime);
					MCP.mInst.partycam.transform.rotation = q;
				}
			}
		}
	}



	#region Mouselook Management
	public static bool getMouselook()
	{
		return cic.ml1.enabled;
	}

	/// <summary>
	/// Setting ml1 to the opposite state first makes toggleMouselook land on the requested state.
	/// </summary>
	public static void setMouselook(bool enable)
	{
		cic.ml1.enabled = !enable;
		cic.toggleMouselook();
	}

	void toggleMouselook()
	{
		// ml2 is re-read from the party camera on each toggle, and LateUpdate relies on this
		// value.
		ml2 = MCP.mInst.partycam.GetComponent<CraftyMouseLook>();

		if (ml1.enabled)
		{
			ml1.enabled = false;
			ml2.enabled = false;

			MCP.toggleCursor(true);
		}
		else
		{
			// The camera's accumulated pitch is zeroed before look is enabled, so looking restarts
			// level.
			ml2.resetRotationY();

			ml1.enabled = true;
			ml2.enabled = true;

			MCP.toggleCursor(false);
		}
	}
	#endregion
}
