using UnityEngine;
using System.Collections.Generic;

///<summary>
/// This is a RadialMenu implementation for the DSA game
/// </summary>
public class RadialMenu : MonoBehaviour
{
	// Definitions of delegates to ease up callback handling
	public delegate void radialCallback (int choice);

	public delegate void radialCallback2 (string choice);

	public GameObject win; // the window to deactivate
	public GameObject prefabIcon;
	public Transform iconParent;
	public float defaultRadius = 150.0f;
	public float defaultAngleRange = 360.0f;
	public float defaultStartAngle;
	public Vector3 origin = Vector3.zero;

	public static RadialMenu i;

	Entry[] ic; // the current Entry Collection
	radialCallback cb;
	radialCallback2 cbAction;
	Vector3 mSize;

	void Awake ()
	{
		i = this;

		// Includes inactive icons, so icons in a hidden window also send their clicks here.
		RadialMenuIcon[] allIcons = win.GetComponentsInChildren<RadialMenuIcon> (true);
		foreach (RadialMenuIcon allIcon in allIcons)
			allIcon.messageReceiver = gameObject;
	}

	private void ClearIcons ()
	{
		Transform[] childIcons = iconParent.GetComponentsInChildren<Transform> (true);
		// GetComponentsInChildren also returns iconParent itself, which must be kept.
		foreach (Transform ic in childIcons)
		{
			if (ic != iconParent)
			{
				Destroy (ic.gameObject);
			}
		}
	}

	/// <summary>
	/// Create a Radialmenu using an array of icon names
	/// This function is a wrapper for the true showing function
	/// </summary>
	/// <param name="icons">List of icons names - string</param>
	/// <param name="helps">a list of help strings that correspond to icons, but don't have to be fully fitting</param>
	/// <param name="callback">A callback delegate for the choice of the user, which is used in this variant of Show</param>
	public void Show (string[] icons, string[] helps, radialCallback callback,
	                  float radius = -1.0f, float startAngle = -1.0f, float angleRange = -1.0f)
	{
		Entry[] icz = new Entry[icons.Length];

		cb = callback;
		// Only one callback is active at a time; the other is cleared so a stale one never fires.
		cbAction = null;

		for (int v = 0; v < icons.Length; v++)
		{
			// Missing help strings become empty, so helps may be shorter than icons.
			if (helps.Length > v)
				icz [v] = new Entry (icons [v], string.Empty, helps [v]);
			else
				icz [v] = new Entry (icons [v], string.Empty, string.Empty);
		}

		ShowInternal (icz, radius, startAngle, angleRange);
	}

	/// <summary>
	/// Create a Radialmenu using an list of Entry structures
	/// This function is a wrapper for the true showing function
	/// </summary>
	/// <param name="entries">Collection of Entry structs</param>
	/// <param name="callback">Callback delegate for the final callback when a user makes his or her choice</param>
	/// <param name="radius">Radius.</param>
	/// <param name="startAngle">Start angle.</param>
	/// <param name="angleRange">Angle range.</param>
	public void Show (Entry[] entries, radialCallback2 callback,
	                  float radius = -1.0f, float startAngle = -1.0f, float angleRange = -1.0f)
	{
		cb = null;
		cbAction = callback;

		ShowInternal (entries, radius, startAngle, angleRange);
	}

	/// <summary>
	/// Displays the radialmenu with both possibilities the user has - to display a collection of Entry structures
	/// or just a list of icons - it can't be avoided issuing the shared code needed for the actual display of the wheel
	/// </summary>
	protected void ShowInternal (Entry[] entries,
	                             float radius = -1.0f, float startAngle = -1.0f, float angleRange = -1.0f)
	{
		ClearIcons ();

		win.SetActive (true);

		// -1 stands for "use the default", so an explicit -1 value can never be passed for any of
		// the three.
		if (startAngle == -1.0f)
			startAngle = defaultStartAngle;
		if (angleRange == -1.0f)
			angleRange = defaultAngleRange;
		if (radius == -1.0f)
			radius = defaultRadius;


		// calculate initial values for angles and issue initial funtions
		float da = angleRange / (float)entries.Length / 180.0f * Mathf.PI;
		float a = startAngle / 180.0f * Mathf.PI;

		// Prepare the structure if icons
		// Place each icon around the container
		ic = new Entry[entries.Length];
		for (int v = 0; v < entries.Length; v++)
		{
			Entry z = entries [v];

			GameObject go = NGUITools.AddChild (iconParent.gameObject, prefabIcon);
			RadialMenuIcon ri = go.GetComponentInChildren<RadialMenuIcon> ();
			ri.icon = z.Icon;
			// The id is the array index, which OnIconClicked uses to look up the entry in ic.
			ri.id = v;
			ri.tt = z.Helptext;
			ri.messageReceiver = gameObject;

			// for every individual icon - calculate it's position
			go.transform.localPosition = new Vector3 ((float)Mathf.Round (origin.x + Mathf.Sin (a) * radius),
			                                          (float)Mathf.Round (origin.y + Mathf.Cos (a) * radius), 
			                                          origin.z - 1);
			a += da;

			ic [v] = z;
		}

		// Setup the size of the wheel so that the window can be placed on screen
		mSize = new Vector3 (radius * 2f, radius * 2f, 1);

		PlaceWindow ();
	}

	/// <summary>
	/// Hides the radial menu again
	/// </summary>
	void Hide()
	{
		win.SetActive (false);
	}

	/// <summary>
	/// Internal function
	/// </summary>
	void PlaceWindow ()
	{
		// Figure out the dimensions of the window by taking the camera's rect into consideration
		Camera cam = UICamera.mainCamera;

		// Find the point on the screen where the mouse was clicked
		Vector3 mousePos = Input.mousePosition;
		// The mouse is turned into viewport coordinates from 0 to 1, the space used for clamping.
		mousePos.x = Mathf.Clamp01 (mousePos.x / Screen.width);
		mousePos.y = Mathf.Clamp01 (mousePos.y / Screen.height);

		// Calculate the size of the window in normalized view coordinates
		float z = cam.orthographicSize / win.transform.parent.lossyScale.y;
		// f is screen pixels per UI unit; it turns the wheel size into a fraction of the screen.
		float f = Screen.height * 0.5f / z;
		Vector2 size = new Vector2 (f * mSize.x / Screen.width, f * mSize.y / Screen.height);

		// We need to keep the entire window on-screen
		mousePos.x = Mathf.Max (size.x / 2f, Mathf.Min (mousePos.x, (1f - size.x / 2f)));
		mousePos.y = Mathf.Max (size.y / 2f, Mathf.Min (mousePos.y, (1f - size.y / 2f)));

		win.transform.position = cam.ViewportToWorldPoint (mousePos);
		mousePos = win.transform.localPosition;

		// Only x and y come from the world point; local z is reset to 0 so the window keeps its
		// depth.
		mousePos.z = 0f;
		win.transform.localPosition = mousePos;
	}

	#region Right-Click close
	/// <summary>
	/// Hotspot-callback for the exit
	/// </summary>
	private void OnExitClick()
	{
		// -1 means closing without a choice: no callback fires, but the menu is hidden.
		OnIconClicked (-1);
	}
	#endregion
	#region Selection callbacks
	/// <summary>
	/// Callbak of the user hovering over icons and made a decision
	/// </summary>
	/// <param name="which"></param>
	private void OnIconClicked (int which)
	{
		if (cb != null && which != -1)
					cb (which);

		if (cbAction != null && which != -1)
			cbAction (ic [which].Action);

		Hide ();
	}

	/// <summary>
	/// The Entry structure is used in the Radialmenu between user and this class
	/// </summary>
	public struct Entry
	{
		public string Icon; // a string describing the icon that corresponds to this Entry. When passed in the collection to this radialmenu, it will get displayed
		public string Action; // alphanumerical representation of the action that the user can choose, passed back to the callback
		public string Helptext; // shown as tooltip of the icon

		public Entry (string icon, string action, string help, bool disabled = false)
		{
			Icon = icon;
			Action = action;
			Helptext = help;
		}
	}
	#endregion
}
