/*
 * One row in the character load list. Assigning pchar fills the name, stats and portrait from a
 * LoadPlayerChar. A click passes the file path to the CharLoadScreen set through control, and
 * DeleteChar removes the file after a confirmation and refreshes the list.
 */
using UnityEngine;
using System.IO;
using PRIVIVAN.Model;

public class oneLoadableChar : MonoBehaviour {
	public UILabel charname;
	public UILabel stats;
	public UITexture charpic;
	public UIToggleButton btDelete;
	protected LoadPlayerChar lpc;
	protected CharLoadScreen cls;
	public CraftyScroll scrolla;
	
	public CharLoadScreen control { set{ cls=value;} }
	
	public LoadPlayerChar pchar { set{  lpc=value; updateChar();  } }
	
	public void OnScroll(float delta){
		scrolla.OnScroll(delta);
	}

	
	private void updateChar(){
		charname.text = lpc.longname.ToUpper();
		stats.text = lpc.stats;


		Texture2D p;
		// Tries a gender-specific image first, then the plain one, then a dummy picked by gender,
		// where w selects the female dummy.
		if(GlobalImgRepo.Contains(lpc.picfile,lpc.g)) {
			p = GlobalImgRepo.Get(lpc.picfile,lpc.g);
		} else {
			p = GlobalImgRepo.Get(lpc.picfile,false);
			if(p==null) p=GlobalImgRepo.Get("images/dummy_"+ (lpc.g==Gender.w?"fe":string.Empty)+ "male",false);
		}
		charpic.mainTexture=p;
	}
	
	public void OnClick(){
		cls.CharClicked(lpc.pcfile);
	}
	
	public void DeleteChar(){
		Confirmbox.askWarning(LanveLio.Loca("chartext_removechar",lpc.shortname),delegate(bool ok) {
			if(ok) {
				File.Delete(lpc.pcfile);
				cls.refreshCharacterContent(true);
				Destroy(this);
			}
		},true);
	}
}
