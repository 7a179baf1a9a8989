/*
 * Temple building whose flags show a material chosen at Awake from templeGod: "godflag/fahne_"
 * plus the lowercase enum name is loaded from Resources, given its texture from GlobalImgRepo and
 * set on every non-null flag renderer. The tooltip uses the god's localized text unless ut1
 * contains "named", and walking into the trigger does nothing.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class Temple : BuildingData
{
	public Renderer[] templeFlags;
	public PRIVIVAN.GodChoice templeGod;
	
	
	public Temple() { }
	
	void Awake()
	{
	  this.setTempleGod();
	}
	
	
	public void setTempleGod()
	{
		string godname = System.Enum.GetName(typeof(GodChoice),templeGod);
		string colorrsc;
		
		// Enum.GetName returns null for a value outside GodChoice, so such a value uses the rahja
		// flag and sets templeGod to Ingerimm.
		if (!string.IsNullOrEmpty(godname))
		   colorrsc = "godflag/fahne_"+godname.ToLower();
		else {
		   colorrsc = "godflag/fahne_rahja";
		   templeGod = PRIVIVAN.GodChoice.Ingerimm;
		}
		Material gm = (Material)Resources.Load(colorrsc, typeof(Material));
		
		if (gm!=null) 
		{
			if (templeFlags!=null)
			{
			var rscTempleflags =  PRIVIVAN.Model.GlobalImgRepo.Get(colorrsc, false);		
			gm.mainTexture = rscTempleflags;
			foreach (Renderer mr in templeFlags) { 
							if (mr!=null) mr.material = gm;
							else Debug.LogError("mr==null for God ID "+ ((int)templeGod) +"!");
			}
			} else Debug.LogError("templeFlags==null for God ID "+ ((int)templeGod) +"!");
		}
		else 
		{
		  Debug.LogWarning("Material "+colorrsc+" for God ID "+ ((int)templeGod) +" not found!");
		}
	}

	protected override string getTooltip()
	{
		
		if (this.ut1.Contains("named")) return base.getTooltip();
		LanveLio l = LanveLio.instance;
		return l.Get("text_bldtype_temple", l.Get("text_"+((int)templeGod)));
	}

	protected override void OnTriggerEnter(Collider other)
	{
	}
}
