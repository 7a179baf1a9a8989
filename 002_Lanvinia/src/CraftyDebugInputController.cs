/*
 * Each frame, this turns keyboard axes and buttons into movement input for the CharacterMotor on
 * the same object. It picks a run or walk speed cap, either strafes or turns, and cancels any step
 * that would end over water. Start caches the motor and up to two CraftyMouseLook components found
 * in children, and Update calls Start again while the motor is still missing. The static cic, set
 * in Start, lets setMouselook change the look state from anywhere, so that call needs Start to
 * have run on some instance.
 */
using UnityEngine;

public class CraftyDebugInputController : MonoBehaviour
{
    private CharacterMotor motor;

    private CraftyMouseLook ml1;
    private CraftyMouseLook ml2;

    public float rotationSpeed;
    public bool strafeActive;


    public float ccSkinWidth = 0.03f;
    public float slopeDetectionDistance = 0.34f;
    public float runSpeed = 10f;
    public float walkSpeed = 4f;


    /// <summary>
    /// Holds the last instance whose Start ran; setMouselook reads it, so it has to be set before
    /// that call.
    /// </summary>
    static CraftyDebugInputController cic;

    void Start()
    {
        cic = this;
        motor = GetComponent<CharacterMotor>();
        // The true flag includes inactive children. Index 0 is read with no length check, so at
        // least one CraftyMouseLook must exist; a second is optional.
        CraftyMouseLook[] mlarray = GetComponentsInChildren<CraftyMouseLook>(true);
        ml1 = mlarray[0];
        if (mlarray.Length > 1)
            ml2 = mlarray[1];
        else
            ml2 = null;
    }

    void Update()
    {
        // Initialisation is retried every frame until a CharacterMotor is found; until then, no
        // input is applied.
        if (motor == null)
            Start();
        if (motor == null)
            return;

        //Running
        if (Input.GetButton("runModifier"))
        {
            motor.movement.maxForwardSpeed = runSpeed;
            motor.movement.maxSidewaysSpeed = runSpeed;
        }
        else
        {
            motor.movement.maxForwardSpeed = walkSpeed;
            motor.movement.maxSidewaysSpeed = walkSpeed;
        }

        //Strafing
        if (Input.GetButtonDown("strafeToggle"))
        {
            strafeActive = !strafeActive;
        }
        Vector3 movdir;
        // In strafe mode the horizontal axis moves sideways. Otherwise it turns the body at
        // rotationSpeed degrees per second, scaled by frame time.
        if (strafeActive)
        {
            movdir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        }
        else
        {
            movdir = new Vector3(0, 0, Input.GetAxis("Vertical"));
            float turnamount = Input.GetAxis("Horizontal") * rotationSpeed * Time.deltaTime;
            transform.Rotate(Vector3.up * turnamount);
        }

        // The vector is normalised and then scaled by the square of its clamped length, which
        // softens small inputs. For example, (0.5,0,0.5) has length about 0.707, so it ends up a
        // unit vector times 0.5. A diagonal (1,0,1) of length 1.414 is clamped to 1, so diagonals
        // are no faster than straight moves.
        if (movdir != Vector3.zero)
        {
            float mag = movdir.magnitude;
            movdir = movdir / mag;
            mag = Mathf.Min(1f, mag);
            mag = mag * mag;
            movdir = movdir * mag;
        }

        if (Input.GetButtonDown("toggleMouselook"))
        {
            this.toggleMouselook();
        }

        Vector3 update_movement = transform.rotation * movdir;

        // If a downward ray from the point one input vector ahead hits the Water layer within 4
        // units, the motor is pushed the opposite way and the move is dropped for this frame.
        if (hasWater(update_movement))
        {

            motor.SetVelocity(update_movement * -1f);

            update_movement = Vector3.zero;
        }

        motor.inputMoveDirection = update_movement;
        motor.inputJump = false;
    }

    void OnExternalVelocity()
    {
    }

    /// <summary>
    /// The ray has no layer mask, so this is true only when the first collider below is on Water.
    /// </summary>
    bool hasWater(Vector3 deltapos)
    {
        Vector3 pos = transform.position + deltapos;

        Ray ray = new Ray(pos, Vector3.down);

        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 4f))
        {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Water"))
            {
                Debug.DrawRay(ray.origin, ray.direction.normalized * hit.distance, Color.blue, 10f);
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Setting ml1 to the opposite state first makes the toggle land on the requested state, unless
    /// the toggle returns early because of an MCP lock.
    /// </summary>
    public static void setMouselook(bool enable)
    {
        cic.ml1.enabled = !enable;
        cic.toggleMouselook();
    }
    /// <summary>
    /// Both look components switch together, and the cursor follows them: shown and unlocked while
    /// look is off, hidden and locked while it is on.
    /// </summary>
    void toggleMouselook()
    {
        if (MCP.lockMovement || MCP.lockMovementScene)
            return;

        if (ml1.enabled)
        {
            ml1.enabled = false;
            if (ml2 != null)
                ml2.enabled = false;

            Screen.showCursor = !ml1.enabled;
            Screen.lockCursor = ml1.enabled;
        }
        else
        {
            ml1.enabled = true;
            if (ml2 != null)
                ml2.enabled = true;

            Screen.showCursor = !ml1.enabled;
            Screen.lockCursor = ml1.enabled;
        }

    }

}
