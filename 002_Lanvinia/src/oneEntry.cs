/*
 * One attribute row of the character generator. It shows the value and a minimum or maximum taken
 * from the class prerequisite, colours the value green or red by whether it meets that, and turns
 * grey when deactivated. The allowed range comes from the global generation settings, picked by
 * isPositive, and isValid combines range and prerequisite. Clicks on an unset value go to the
 * generator.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class oneEntry : MonoBehaviour {

	public UILabel min;
	public UILabel caption;
	public UILabel val;
	public UIPanel hoverBg;

	public Color defValue=Color.white;
	public Color notmetValue=Color.red;
	public Color metValue=Color.green;
	public Color defCaptionValue = new Color(0.72156864f, 0.6431373f, 0.5411765f);
	public Color deactValue = new Color(0.4f,0.4f,0.4f);

	
	public bool isClickable;
	
	public CharacterGenerator chargen{ set{ cg=value;} }
	protected CharacterGenerator cg;
	public string attribute { set {
					_attrib=value;
					caption.text = LanveLio.LocaAttrib(_attrib);
				}
	}
	/// <summary>
	/// Before Start, gen is null and the range stays unset; Start reassigns the stored flag to fill
	/// it.
	/// </summary>
	public bool isPositive { get { return _ispos;} set {
			_ispos = value;
			if(gen != null){
		        if(_ispos){
			        _minval=gen.minpos; 
			        _maxval=gen.maxpos;
			    } else {
				        _minval=gen.minneg; 
				        _maxval=gen.maxneg;
				    }
				}
		}
	}
	private bool _ispos;
	protected string _attrib;
	private GlobalSettings.CharacterSettings.Generation gen;
	private int _minval;
	private int _maxval;
	private bool _active=true;
	private int _cVal;


	void Start(){
		gen = GlobalSettings.charset.gen;
		isPositive = _ispos;
	}

	public void OnEnable(){
		hoverBg.alpha=0;
	}
	/// <summary>
	/// 0 shows blank and -1 shows "?"; reassigning prereq recolours the row for the new value.
	/// </summary>
	public int cVal { get{ return _cVal; } set{ 
			_cVal=value;
			if(_cVal==0) val.text = string.Empty;
				else if(_cVal==-1) val.text = "?";
				else val.text = _cVal.ToString();
			prereq=_pr;
		}
	}
	/// <summary>
	/// Reactivating restores the prerequisite colours.
	/// </summary>
	public bool isActive { get { return _active; } set { 
		   _active=value;
			if(_active){
					prereq=_pr;
			} else {
				val.color=deactValue;
				caption.color=deactValue;
			}
		}
	}

	public CharacterClass.PreReq prereq {
			set {
				_pr=value;
				if(_pr == null){
					min.text=string.Empty;
					val.color = defValue;
					caption.color = defCaptionValue;
					return;
				}
				if(_pr.ismin) {
					min.text= LanveLio.Loca("chartext_min",_pr.val);
				} else {
					min.text = LanveLio.Loca("chartext_max",_pr.val);
				}
				// A value of 0 stays neutral. A minimum of 12 with value 14 turns green; value 10
				// turns both value and caption red.
				if(_cVal ==0) {
					val.color=defValue;
					caption.color=defCaptionValue;
				}	else if((_pr.ismin && _cVal >= _pr.val) || (!_pr.ismin && _cVal <= _pr.val)) {
					val.color=metValue;
					caption.color=defCaptionValue;
				} else {
					val.color=notmetValue;
					caption.color=notmetValue;
				}
			}
	}

	private CharacterClass.PreReq _pr;

	/// <summary>
	/// Without a prerequisite, only the lower bound is checked; otherwise the value must lie in
	/// [_minval, _maxval] and meet the prerequisite.
	/// </summary>
	public bool isValid { get {
			if(_pr==null && _cVal>=_minval) return true;

			if(_cVal>=_minval && cVal<=_maxval){
				if(_pr.ismin && _cVal>=_pr.val || !_pr.ismin && _cVal<=_pr.val)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Forwarded when the row is active and unset (-1), or always when isClickable.
	/// </summary>
	public void OnClick(){
		if((isActive && _cVal==-1) || isClickable) {
			cg.entryClicked(_attrib);
			OnHover(false);
		}
	}
	
	/// <summary>
	/// Fades the highlight over 0.2 seconds; fading out is always allowed.
	/// </summary>
	public void OnHover(bool doit){
		if( (doit && isActive && _cVal==-1) || (!doit || isClickable))
			TweenAlpha.Begin(hoverBg.gameObject,0.2f,doit?1:0);
	}
}
