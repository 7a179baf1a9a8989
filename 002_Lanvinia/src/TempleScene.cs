/*
 * Shows the temple variant for one god. It loads that god's flag texture into the shared flag
 * material and turns on the matching setup's object, deactivating the others. It adopts that
 * setup's camera, or falls back to the first setup when no setup matches. Finally it reapplies any
 * camera setup on the chosen object and refreshes quality.
 */
using UnityEngine;
using System;
using PRIVIVAN;
using PRIVIVAN.Model;

public class TempleScene : InsideScene {

	public Material flagmat;
	public TempleSetup[] temples;
	public TempleSetup CurrentSetup { get; private set; }
	public static string[] godtexResname = new string[]{"godflag/fahne_praios","godflag/fahne_rondra","godflag/fahne_efferd","godflag/fahne_travia","godflag/fahne_boron","godflag/fahne_hesinde","godflag/fahne_firun","godflag/fahne_tsa","godflag/fahne_phex","godflag/fahne_peraine","godflag/fahne_ingerimm","godflag/fahne_rahja","godflag/fahne_swafnir","godflag/fahne_ifirn"};
	
	[Serializable]
	public class TempleSetup {
		public PRIVIVAN.GodChoice god;
		public GameObject obj;
		public GameObject avatar;
		public Camera cam;
	}
	
	// Use this for initialization
	public void Start () {
	
	}

	public void setTempleType(PRIVIVAN.GodChoice tgod) {
		// The texture index is the god's enum offset from Praios, so Praios reads the first path;
		// the path array's order must follow the enum's order.
		int godidx = (int)tgod - (int)PRIVIVAN.GodChoice.Praios;
		Texture2D tex = PRIVIVAN.Model.GlobalImgRepo.Get (TempleScene.godtexResname [godidx]);
		if (tex != null) {
			this.flagmat.mainTexture = tex;
		} else {
			Debug.LogWarning("Failed to load godtex for god id "+godidx+", "+TempleScene.godtexResname [godidx]);
		}
		TempleSetup usesetup = null;
		foreach (TempleSetup ts in this.temples) {
			if (ts.god == tgod) {
				usesetup = ts;
				ts.obj.SetActive (true);
				this.cam = ts.cam;
			} else if(ts.obj.activeSelf) {
				ts.obj.SetActive(false);
			}
		}
		// When no setup matches, the first entry is shown. This needs at least one configured
		// temple.
		if (usesetup == null) {
			usesetup = this.temples[0];
			Debug.LogWarning("TempleScene: Didn't Find TempleSetup for "+tgod.ToString()+", using First temple: "+this.temples[0].god);
			usesetup.obj.SetActive(true);
			cam = usesetup.cam;
		}
		
		this.CurrentSetup = usesetup;
		DungeonCameraSetup dcs = usesetup.obj.GetComponent<DungeonCameraSetup>();
		if (dcs != null) {
			dcs.ReapplySetup();
		}
		UpdateQuality ();
	}


}
