/*
 * Each frame, unless MCP reports a movement lock, this rotates its transform from mouse movement:
 * yaw and pitch, yaw only, or pitch only, depending on axes. Sensitivities are scaled by static
 * multipliers shared by every instance, which stay at 1 until updateMultipliers reads them from
 * PlayerPrefs.
 */
using UnityEngine;

public class CraftyMouseLook : MonoBehaviour
{
    public enum RotationAxes
    {
        MouseXAndY = 0,
        MouseX = 1,
        MouseY = 2
    }

    public RotationAxes axes;
    public float sensitivityX = 15f;
    public float sensitivityY = 15f;
    public float minimumX = -360f;
    public float maximumX = 360f;
    public float minimumY = -60f;
    public float maximumY = 60f;

    private static float xmultiplier = 1f;
    private static float ymultiplier = 1f;
    public static void updateMultipliers()
    {
        xmultiplier = PlayerPrefs.GetFloat("mouselook_xmult", 1f);
        ymultiplier = PlayerPrefs.GetFloat("mouselook_ymult", 1f);
    }
    /// <summary>
    /// Accumulated pitch in degrees, clamped to minimumY..maximumY and applied negated so that
    /// upward mouse motion looks up. For example, 50 plus a delta of 15 clamps to 60.
    /// </summary>
    private float rotationY;

	public static int needmultupdate;

    void Update()
    {
		if (MCP.lockMovement || MCP.lockMovementScene)
			return;

        if (axes == RotationAxes.MouseXAndY)
        {
            // Yaw is added to the current angle with no clamp; minimumX and maximumX are never
            // read.
            var num = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * xmultiplier * sensitivityX;
            rotationY = rotationY + Input.GetAxis("Mouse Y") * ymultiplier * sensitivityY;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
            transform.localEulerAngles = new Vector3(-rotationY, num, 0f);
        }
        else if (axes == RotationAxes.MouseX)
        {
            transform.Rotate(0f, Input.GetAxis("Mouse X") * xmultiplier * sensitivityX, 0f);
        }
        else
        {
            rotationY = rotationY + Input.GetAxis("Mouse Y") * ymultiplier * sensitivityY;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
            // Pitch-only mode keeps the current yaw and sets roll to zero.
            transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0f);
        }
    }

    public void resetRotationY()
    {
        rotationY = 0;
    }

    private void Start()
    {
        // Physics is stopped from rotating an attached rigidbody, so only the mouse sets
        // orientation.
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().freezeRotation = true;
        }
    }
}
