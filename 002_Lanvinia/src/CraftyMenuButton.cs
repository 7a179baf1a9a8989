/*
 * Draws a menu button as one cell of a texture atlas. buttonID picks the cell, and state picks a
 * row below it: 0 normal, 1 hover, 2 disabled. Handlers and setters only change state or buttonID.
 * Update applies those changes later, by comparing them with curId and cstate, which hold what is
 * currently drawn. A click sends menuButtonClick with the id to target.
 */
using UnityEngine;

public class CraftyMenuButton : MonoBehaviour {
    public UITexture buttonSprite;
    public int buttonID;
    public GameObject target;
    public Vector2 buttonSize;
    public Vector2 textureSize;
    public string buttonHelptext = string.Empty;
    protected int curId = -1;
    protected Vector2 offset = Vector2.zero;
    protected Vector2 tSize = Vector2.zero;
    /// <summary>
    /// cstate is the state currently drawn into uvRect; -1 means setButtonID has not run yet.
    /// </summary>
    protected int cstate = -1;
    protected int state = -1;
    protected float bSizeY;

    public bool disabled {
        get {
            return state==2;
        }
        set {
            state = value ? 2 : 0;
        }
    }

    void Start() {
        // Overrides any inspector value, so buttons are always laid out as 64x64 cells.
        buttonSize = new Vector2(64,64);
    }
	void OnHover(bool IsOver) {
        // Hover is ignored until the button is set up and while it is disabled.
        if(cstate>-1 && !disabled)
            state = (IsOver) ? 1 : 0;
    }
    void OnClick() {
        // Only clicks with touch id -1, NGUI's left mouse button, are forwarded.
        if (!disabled && UICamera.currentTouchID == -1) {
            target.SendMessage("menuButtonClick",curId);
        }
    }
    void OnTooltip(bool show) {
        if(show) {
            UICraftyTooltip.ShowText(LanveLio.instance.Get(buttonHelptext).ToUpper(), string.Empty, this.transform.position);
        } else {
            UICraftyTooltip.ShowText(null, string.Empty);
        }
    }

    public void setButtonID(int newbtid) {
        buttonID = newbtid;
        curId = buttonID;
        // Horizontal cell offset, e.g. buttonSize 64, textureSize 256 and id 5: 320 % 256 = 64,
        // giving u = 0.25.
        offset.x = (Mathf.RoundToInt(buttonID*buttonSize.x)%Mathf.RoundToInt(textureSize.x))/textureSize.x;
        bSizeY = buttonSize.y/textureSize.y;
        // Atlas row of the id, e.g. id 5 with 4 cells per row lies in row 1.
        int grank = Mathf.FloorToInt(buttonID/(textureSize.x/buttonSize.x));
        // Each atlas row spans three cell heights, one per state, so id 5 gives 1 - 192/256 - 0.25
        // = 0.
        offset.y = 1-((grank*buttonSize.y*3)/textureSize.y)-bSizeY;
        // Re-setting the id keeps a non-normal state while the object is active; otherwise the
        // button resets to normal.
        if(cstate!=-1 && this.gameObject.activeSelf && state!=0) {
            state = cstate;
        } else {
            state = 0;
            cstate = 0;
        }
        // The v coordinate moves down one cell height per state value.
        buttonSprite.uvRect = new Rect(offset.x,offset.y+cstate*-bSizeY,buttonSize.x/textureSize.x,bSizeY);
    }

    void Update() {
        if(curId!=buttonID && buttonSprite!=null)
            setButtonID(buttonID);
        // Applies a state change only once per change, by moving the existing rect's y coordinate.
        if(cstate!=state && state!=-1) {
            Rect r = buttonSprite.uvRect;
            r.y = offset.y + state*-bSizeY;
            buttonSprite.uvRect = r;
            cstate = state;
        }
    }

    public void setDisabled(bool dodisable) {
        if(dodisable) {
            state = 2;
        } else {
            state = 0;
        }
    }
}
