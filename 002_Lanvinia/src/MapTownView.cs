/*
 * Clickable map town whose hover, selection and route-target flags all drive one light, while a
 * quest flag shows a marker that is created on first use. Hover, click and tooltip callbacks
 * forward to the MapView to highlight roads or select the town, and show localized text. Each flag
 * setter calls its update method at once, so setting a property is the only step callers need.
 */
using UnityEngine;

public class MapTownView : MonoBehaviour {

	public GameObject selLight; // Lign for select and hover
	public MapView mv; // Ref to MapView
	public TextMesh flyText; 
	public GameObject questMarkerPrefab; // prefab
	private Color targetCol;

	public string intname = string.Empty; // id of town for localization

	// some colors
	public Color lightCurrent = Color.white;
	public Color lightHover = Color.green;
	public Color lightSeaTarget = Color.blue;
	public Color lightLandTarget = Color.yellow;

	public bool isReady=false;

	private bool _sel = false;
	private bool _hover = false;

	private bool _seatarget = false;

	private bool _quest=false;
	private GameObject qmInstance;

	public bool hover { // setter marks light visiblility
		get { return _hover; }
		set { 
			_hover = value;
			UpdateLight();
		}
	}

	public bool selected { // setter marks light visiblility
		get { return _sel; }
		set { 
			_sel = value;
			UpdateLight();
		}
	}

	public bool seatarget { // setter marks light visiblility
		get { return _seatarget; }
		set { 
			if (value) // may change color or not
				targetCol = lightSeaTarget;
			_seatarget = value;
			UpdateLight();
		}
	}

	/// <summary>
	/// This shares _seatarget with seatarget, and only the colour differs. The two flags cannot be
	/// set independently, and this getter reports either one.
	/// </summary>
	public bool landtarget { // setter marks light visiblility
		get { return _seatarget; }
		set { 
			if (value) // may change color or not
				targetCol = lightLandTarget;
			_seatarget = value;
			UpdateLight();
		}
	}

	public bool quest { // show questmarker or not
		get { return _quest; }
		set { 
			_quest = value;
			UpdateQuestMarker();
		}
	}

	void Start () {
		// The light stays hidden until a flag setter calls UpdateLight.
		selLight.SetActive(false);
	}

	public string townname {
		get { return LanveLio.Loca(intname+"_0"); }
	}

	void OnTooltip( bool isIn ) {
		if (isIn && !mv.animating) {
			if (mv.mapmode != string.Empty)
				UICraftyTooltip.ShowText(townname,LanveLio.Loca("maptext_"+intname));
			else
				UICraftyTooltip.ShowText(townname,LanveLio.Loca("maptext_"+intname), new Vector3(0f,0f,0f));
		}
		else
			UICraftyTooltip.ShowText(null, string.Empty);
	}


	void OnHover( bool isIn ) {
		hover = isIn;
		mv.highlightRoads(intname,isIn);
	}

	void OnClick () {
		if (isReady)
			mv.selectTown(this);
		
		else
			Messagebox.showWarn("Town "+townname+" is not ready yet",false);
	}

	void UpdateQuestMarker() {

		if (_quest) {
			if (qmInstance == null) {
				qmInstance = NGUITools.AddChild(gameObject,questMarkerPrefab);
				// Dividing by the parent's x scale cancels it: a town scaled 2 gives the marker a
				// scale of 0.5, so the marker keeps unit size.
				qmInstance.transform.localScale = Vector3.one / transform.localScale.x;
				Quaternion rot = Quaternion.identity;
				rot.eulerAngles = new Vector3(60f,0f,0f);
				qmInstance.transform.localRotation = rot;
			}
			else
				qmInstance.SetActive(true);

		} else {
			if (qmInstance != null)
				qmInstance.SetActive(false);
		}

	}

 
	/// <summary>
	/// The light shows when any flag is set. Colour priority is hover, then the target colour, then
	/// lightCurrent; for example, selected and hovered gives lightHover.
	/// </summary>
	void UpdateLight( ) {
		if (selLight != null) {
			selLight.SetActive(_hover || _sel || _seatarget);
			
			if (selLight.activeSelf) {
				if (_hover) {
					selLight.light.color = lightHover;
				} else if (_seatarget)
					selLight.light.color = targetCol;
				else 
					selLight.light.color = lightCurrent;
			}
		}
	}
}
