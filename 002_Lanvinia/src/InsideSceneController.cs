using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIVIVAN.Model;

public abstract class InsideSceneController : MonoBehaviour {
	
	/// <summary>
	/// Chooses how SetInitialInhabitant picks the figure: a fixed gender, a coin flip, or the
	/// caller's code; defined falls back to random when no code is given.
	/// </summary>
	public enum InhabitantType {
		male,
		female,
		random,
		defined
	}

	public InsideScene ins;

	/// <summary>
	/// Name of a delayed action run by Update once timetowait runs out; only "leavenow" is acted
	/// on, and empty means nothing is pending.
	/// </summary>
	protected string todo = string.Empty;
	protected bool entering = true;
	protected BuildingData bd;
	protected float timetowait;
	/// <summary>
	/// Set by a left click while enterActive, and preset from ins.hasAnimation in enterPrepare;
	/// when true, Enter stops waiting and finalizes without calling ins.EnterScene.
	/// </summary>
	private bool animationSkip;
	private bool enterActive;
	protected string music="tavern";
    protected RadialMenu.Entry[] rmControl;
	/// <summary>
	/// Keyed by "&lt;location intname&gt;_&lt;ut1&gt;"; each value is a gender letter followed by
	/// the serialized appearance, so a building keeps its figure between visits. Created in Start.
	/// </summary>
	protected Dictionary<string,string> storedInhabitant;
	protected string cInhabitant;
	/// <summary>
	/// A SetInhabitant request made before the scene existed; Open replays it once and clears it.
	/// </summary>
	protected string delayedSetInhabitant = string.Empty;
	protected string defaultname = "INSSC";
	private string _dbg;
	/// <summary>
	/// These three values are captured on entry and put back by leaveFinalize.
	/// </summary>
	protected bool hadMouselook;
	protected Color beforeAmbilight;
	protected bool beforeFog;
	
	protected string BuildingId{ get{ return bd.BuildingId;}}


	public abstract void setMenu();
	public abstract bool handles(string which);
	public abstract string getLocationCap();

	/// <summary>
	/// Accepts only a GameObject carrying BuildingData; null or a missing component throws
	/// MissingComponentException, so bd is set whenever the setter returns.
	/// </summary>
	public virtual GameObject house { set{
		        
		if(value != null) {
			bd = value.GetComponent<BuildingData>();
			if(bd==null) throw new MissingComponentException("HouseController needs Component BuildingData attached");
		} else {
			throw new MissingComponentException("InsideSceneController needs Component BuildingData attached");
		}
		} 
	}

	/// <summary>
	/// Converts bd.ut2 to an integer and looks up localized text for "&lt;location
	/// intname&gt;_&lt;number&gt;", e.g. ut2 "3" in a location named town gives key town_3; any
	/// exception, such as a non-numeric ut2, yields defaultname.
	/// </summary>
	protected virtual string myname { 
		get { 
			try{
				int ut2i=System.Convert.ToInt32(bd.ut2);
				return LanveLio.Loca(MCP.mInst.currentLocation.intname+"_"+ut2i);
			}catch(System.Exception){
				return defaultname;
			}
		}
	}

	/// <summary>
	/// Returns an empty string instead of throwing when bd cannot be read.
	/// </summary>
	public virtual string bdut2 { 
		get { 
			try{
				return bd.ut2;
			}catch(System.Exception){
				return string.Empty;
			}
		}
	}

	public virtual string bdut1 { 
		get { 
			try{
				return bd.ut1;
			}catch(System.Exception){
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// The setter also mirrors the text into the developer info label.
	/// </summary>
	public virtual string debugInfo { 
		get {
				return _dbg;
			}
			set {
				_dbg=value;
				MCP.mInst.devInfoLabel.text=_dbg;
			}
	}

	
	public virtual bool needsSubscene { get {
			return true;
		}
		
	}

	protected BuildingState GetBuildingState(){
		return bd.GetBuildingState();
	}
	
	
	/// <summary>
	/// "leave" and "exit" both call Leave; any other id only logs a warning, so subclasses override
	/// this to add their own actions.
	/// </summary>
	public virtual void handleMenuClick(string clickid){
		switch(clickid){
		case "leave":
		case "exit":
			Leave();
			break;
		default:
			Debug.LogWarning("ClickID "+clickid+" for Handlemenu of Class "+ this.GetType().FullName+ " unimplemented");
			break;
		}
	}

	/// <summary>
	/// hadMouselook is true only when mouselook was on and adsiniMouselook was off; leaveFinalize
	/// turns mouselook back on only in that case.
	/// </summary>
	public virtual void initController(){
					hadMouselook = CraftyInputController.getMouselook() && !CraftyInputController.cic.adsiniMouselook;
					CraftyInputController.setMouselook(false);
	}

	/// <summary>
	/// The scene must carry an InsideScene component. A pending delayed inhabitant is applied after
	/// UpdateQuality and cleared before Enter starts, so it is used once.
	/// </summary>
	public virtual void Open(GameObject scene) {
		MCP.lockMovementScene=true;
		ins=scene.GetComponent<InsideScene>();
		ins.controller=this;

		MCP.setUIPartyCamActive(false);
		MainUIView.mInst.updateButtonSet();

        if(music != string.Empty) MusicControl.PlayAmbient(music,false);
	
		ins.UpdateQuality();
		if(!string.IsNullOrEmpty(delayedSetInhabitant)){
			Debug.Log("Setting Delayed inhabitant to "+delayedSetInhabitant);
			SetInhabitant(delayedSetInhabitant);
		}
		delayedSetInhabitant=string.Empty;
		StartCoroutine(Enter());

	}

	protected virtual void Start(){
		storedInhabitant = new Dictionary<string,string>();
	}

	protected virtual void Update(){
		if(todo!=string.Empty){
			timetowait-=Time.deltaTime;
			// When the countdown reaches zero, the pending action runs once; both fields are then
			// reset so it does not repeat.
			if(timetowait<=0){
				switch(todo) {
				case "leavenow":
					LeaveNow ();
					break;
				}
				timetowait=0;
				todo=string.Empty;
			}
		}
		// Clicks count as a skip only during Enter's wait window.
		if(Input.GetMouseButtonDown(0) && enterActive) animationSkip = true;
	}
	
	/// <summary>
	/// entering is cleared first, so the animDone call in LeaveNow will not run EnterFinalize. With
	/// no pending action and an animated scene, the exit animation starts and LeaveNow follows five
	/// seconds later through Update; otherwise the scene is left at once.
	/// </summary>
	public virtual void Leave() {
		entering=false;
		if(todo == string.Empty && ins!=null && ins.hasAnimation) {
			ins.ExitScene();
			todo = "leavenow";
			timetowait = 5;
			debugInfo="Leaving";
		}else {
			LeaveNow();
		}
	}

	public virtual void leaveFinalize(){
		todo=string.Empty;
		timetowait=0;	// ensure nothing dangling
		debugInfo= string.Empty;
		RenderSettings.ambientLight = beforeAmbilight;
		RenderSettings.fog = beforeFog;
		// Movement stays locked if WindowManager still wants it locked; only the scene lock is
		// always released.
		MCP.lockMovement= WindowManager.lockmove;
		MCP.lockMovementScene=false;
		Debug.Log("lockmovement Setup in ISS.leaveFinalize done");
		MCP.cp.ISactive = string.Empty;
		MCP.cp.ISid = string.Empty;
		MCP.mInst.locationLabel.text = MCP.mInst.currentLocation.displayname;
		MCP.mInst.resetController();
		if(hadMouselook)CraftyInputController.setMouselook(true);

	}
	
	/// <summary>
	/// Stops and hides the interior, shows the outer location again and then restores the saved
	/// state in leaveFinalize.
	/// </summary>
	public virtual void LeaveNow() {
		if(ins != null) {
			ins.StopAnimation();
			if(ins.gameObject!=null){
				NGUITools.SetActive(ins.gameObject,false);
			}
		}

		animDone();

		MCP.mInst.currentLocation.gameObject.SetActive(true);
		leaveFinalize();
	}
	
	
	/// <summary>
	/// Also reached from LeaveNow; the entering flag keeps it from finalizing an entry during a
	/// leave.
	/// </summary>
	public virtual void animDone() {
		if(entering) EnterFinalize();
	}

	/// <summary>
	/// setMenu runs before initController and the caption update, and the render settings are saved
	/// before the scene's own ambient light and fog replace them.
	/// </summary>
	protected virtual void enterPrepare(){
		entering=true;

		animationSkip =false;
		setMenu();
		initController();
			
		MCP.mInst.locationLabel.text=getLocationCap();
		UICraftyTooltip.ShowText(null,string.Empty);
		MCP.mInst.updateMasterSettings();
		beforeAmbilight=RenderSettings.ambientLight;
		beforeFog=RenderSettings.fog;
		
		if(ins != null) {
			RenderSettings.ambientLight=ins.ambient;
			RenderSettings.fog = ins.fog;
			animationSkip= ins.hasAnimation;
			SetInitialInhabitant();
		}

	}

	/// <summary>
	/// Waits up to one second measured in real time, so timeScale does not stretch it, and checks
	/// once per frame; a click or a preset skip ends the wait early.
	/// </summary>
	public virtual IEnumerator Enter(){
		enterPrepare();

		ins.showgui = false;
		ins.ResetCam(true);
		
		// old kind
		MCP.mInst.currentLocation.gameObject.SetActive(false);
		
		NGUITools.SetActive(ins.gameObject,true);
		if(ins.cam != null){
			ins.cam.gameObject.SetActive(true);
			ins.cam.enabled=true;
		}
		enterActive=true;
		float waitTime = Time.realtimeSinceStartup + 1;
		
		while(waitTime - Time.realtimeSinceStartup > 0 && !animationSkip) {
			yield return new WaitForEndOfFrame();
		}
		enterActive=false;
		// Without a skip, the scene's enter animation plays; with a skip, ResetCam(false) runs and
		// EnterFinalize is called directly.
		if(!animationSkip){
			ins.EnterScene();			
		}else{
			ins.ResetCam(false);
			EnterFinalize();
		}
	}
	
	protected virtual void EnterFinalize(){
		
	}

	/// <summary>
	/// A single entry runs its action at once without showing the menu. Otherwise the ring distance
	/// grows with the entry count: up to 4 entries use 45, 5 or 6 use 65, and 7 or more use 80.
	/// </summary>
	protected virtual void ShowRadialMenu(){
		if(rmControl != null) {
			if(rmControl.Length == 1) {
				handleMenuClick(rmControl[0].Action);
				return;
			} else {
				float thisdist=45;
				if(rmControl.Length > 6) thisdist=80;
				else if(rmControl.Length > 4) thisdist=65;
				
				RadialMenu.i.Show(rmControl,handleMenuClick,thisdist);
			}
		}
	}
	
	public virtual void OnClick(){
		// Opens the menu only for a left mouse click (touch id -1), when no input field has focus
		// and no window is open.
		if(UICamera.currentTouchID == -1 && !UICamera.inputHasFocus && WindowManager.OpenCount==0)
			ShowRadialMenu();
	}

	/// <summary>
	/// objects[0] is treated as the male figure and objects[1] as the female one. The matching
	/// figure is activated, the other is hidden, and its appearance component is returned. A lone
	/// object is used for any gender. A gender other than "m" or "f" with two objects returns null.
	/// </summary>
	protected virtual VillagerAppearanceRandomize GetInhabitantAR(string gender){
		VillagerAppearanceRandomize r=null;
		if(ins.objects != null && ins.objects.Length > 1){
						ins.objects [1].SetActive (gender == "f");
						if (gender == "f") {
								r = ins.objects [1].GetComponent<VillagerAppearanceRandomize> ();
						}
				}
		if(ins.objects != null && ins.objects.Length > 0){
			bool gotIt = gender == "m" || ins.objects.Length==1;
			ins.objects [0].SetActive (gotIt);
						if (gotIt) {
								r = ins.objects [0].GetComponent<VillagerAppearanceRandomize> ();
						}
				}

		if( r!= null) r.randomizeOnStart=false;
		return r;
	}

	/// <summary>
	/// Randomizes the figure and stores "gender + serialized" under this building's key,
	/// overwriting any older entry; if no figure is found, nothing is stored.
	/// </summary>
	protected virtual void SetRandomInhabitant(bool genderMale){
		string gender = genderMale ? "m":"f";
		string myloc = MCP.mInst.currentLocation.intname+"_"+bd.ut1;
		VillagerAppearanceRandomize costar = GetInhabitantAR(gender);
		if(costar != null){
			costar.RandomizeNow();
			Debug.Log("Storing Inhabitant "+myloc+" with: "+gender+costar.serializedString);
			cInhabitant = gender+costar.serializedString;
			if(storedInhabitant.ContainsKey(myloc)){
				storedInhabitant[myloc]=cInhabitant;
			}else{
				storedInhabitant.Add(myloc,cInhabitant);
			}
		}
	}
	/// <summary>
	/// Returns false without a building, otherwise true for a male figure. For example, a random
	/// request with nothing stored flips a coin (Random.value &lt; 0.5 means male) and stores the
	/// new figure. A second visit applies the stored code instead. A defined code overwrites the
	/// stored entry.
	/// </summary>
	protected virtual bool SetInitialInhabitant([System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(InhabitantType.random)]InhabitantType	inhabitantType,string code=""){
		if(bd == null) return false;
		string myloc = MCP.mInst.currentLocation.intname+"_"+bd.ut1;
		bool gender = true;
		if(string.IsNullOrEmpty(code) && inhabitantType==InhabitantType.defined) inhabitantType = InhabitantType.random;
		if(!storedInhabitant.ContainsKey(myloc) && inhabitantType != InhabitantType.defined){
			if(inhabitantType == InhabitantType.random){
				gender = UnityEngine.Random.value < 0.5f;
			}else{
				gender = inhabitantType == InhabitantType.male;
			}
			SetRandomInhabitant(gender);
		}else{
			if(inhabitantType != InhabitantType.defined) {
				code = storedInhabitant[myloc];
			} else {
				if(storedInhabitant.ContainsKey(myloc)){
					storedInhabitant[myloc]=code;
				}else{
					storedInhabitant.Add(myloc,code);
				}
			}
			Debug.Log("(Re)Storing Inhabitant "+myloc+" with: "+code);
			// The gender is taken from the code's first letter.
			gender = code.Substring(0,1) == "m";
			applyInhabitant(code);
		}
		return gender;
	}
	/// <summary>
	/// Before the scene and its objects exist, the request is saved for Open. A one-letter value
	/// asks for a random figure ("m" is male, anything else female), skipped when force is false
	/// and the current figure already has that gender. A longer value is a full code, applied
	/// unless it is already shown.
	/// </summary>
	public virtual void SetInhabitant(string which,bool force = true){
		if(ins==null || ins.objects==null){
			delayedSetInhabitant=which;
			Debug.Log("Delaying SetInhabitant to "+which);
			return;
		}
		if(ins.objects.Length == 0){
						Debug.Log("No Objects set for SetInhabitant to " + which + ", ignoring");
						return;
				}
		Debug.Log("SetInhabitant to "+which);
		if(which.Length==1){
			if(force || string.IsNullOrEmpty(cInhabitant) || cInhabitant.Substring(0,1) != which){
				SetRandomInhabitant(which == "m");
			}
		} else if(which.Length > 1 && which != cInhabitant) {
			applyInhabitant(which);
		}
	}

	/// <summary>
	/// Splits the code into the gender letter and the serialized rest. cInhabitant changes only
	/// when applying succeeds; failures are logged.
	/// </summary>
	protected virtual void applyInhabitant(string currData){
					string gender = currData.Substring (0, 1);
					string serdata = currData.Substring (1);
			
					VillagerAppearanceRandomize costar = GetInhabitantAR (gender);
					if (costar != null) {
							try {
									costar.ApplySerializedString (serdata);
									cInhabitant =currData;
							} catch (System.Exception e) {
									Debug.LogError ("Error applying serdata " + serdata + ":\n" + e.Message + "\n" + e.StackTrace.ToString ());
							}
					} else {
							Debug.LogError ("No Villager-AR found");
					}

	}
	
	public virtual void OnTooltip(bool isOn){

	}
}
