/*
 * Places an NGUI overlay above a battle character and shows its name, its health as a text label
 * or a fill bar, and floating texts for value changes. setBattleChar binds the character and both
 * cameras and stores the starting cLE and cAE values. Each LateUpdate then projects a point two
 * units above the target into the UI camera and moves this object there. Widgets are switched on
 * or off whenever the on-screen flag changes. checkValueModification compares the current
 * attributes with the stored ones, spawns tweened labels for any difference and refreshes the
 * health display.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;

#pragma warning restore 108

public class BattleCharUI : MonoBehaviour {
    public BattleCharBehaviour bcb;
    public UILabel charname;
    public UILabel lblCharHealth;
    public UIFilledSprite barCharHealth;
    public GameObject AEmod;
    public GameObject LEmod;
    public GameObject Message;
    public Transform target;
    public Color playerLEMod;
    public Color npcLEMod;

    private bool _showbar = true;
    private bool _showhealth = true;
    private bool fixedDataVisible;

    private Transform mTrans;
    private Camera mGameCam;
    private Camera mUICam;
    private Vector3 mPos;
    private bool mVisible;

    private int aeold;
    private int leold;

    /// <summary>
    /// Labels of floating texts that are still animating; they follow only the on-screen flag, and
    /// their count sets how far down a new message starts.
    /// </summary>
    private List<UIWidget> dynWidgetList;
    private List<UIWidget> fixedWidgetList;

    private Color mycol;

    public bool HealthBar {
        get { return _showbar; }
        set { _showbar = value; updateVisibility();  }
    }

    public bool HealthDisplay {
        get { return _showhealth; }
        set { _showhealth = value; updateVisibility(); }
    }

    void Start () {
		mTrans = transform;
        dynWidgetList = new List<UIWidget>();
        fixedWidgetList = new List<UIWidget>();
        fixedWidgetList.Add(charname);
        // Runs LateUpdate once so mVisible is set before the first visibility pass; it returns
        // early while target is still null.
        LateUpdate();
        updateVisibility();
        updateHealth();
	}

    public void setupHealthDisplay(PRIVIVAN.HealthDisplay hd, bool doupdate=true) {
        // BAR selects the bar, OFF hides health, and any other value shows the text label.
        _showbar = (hd == PRIVIVAN.HealthDisplay.BAR);
        _showhealth = (hd != PRIVIVAN.HealthDisplay.OFF);
        if (doupdate) {
            updateVisibility();
        }
    }

    public void setBattleChar(BattleCharBehaviour battlecharb, Camera uicam, Camera battlecam, PRIVIVAN.HealthDisplay hddisp) {
        target = battlecharb.transform;
        bcb = battlecharb;
        mGameCam = battlecam;
        mUICam = uicam;
        leold = bcb.data.chara.attr("cLE", false);
        aeold = bcb.data.chara.attr("cAE", false);
        try {
            if (bcb.data.isnpc) {
                mycol = npcLEMod;
            } else {
                mycol = playerLEMod;
            }
            mycol.a = 1.0f;
        }catch(System.Exception) {
        }
        if (charname!=null) {
            charname.text = bcb.data.cname;
        }
        setupHealthDisplay(hddisp, true);
        setFixeddataVisible(false);
    }

    public void setFixeddataVisible(bool vis) {
        fixedDataVisible = vis;
        updateVisibility();
    }

    void updateVisibility() {
        // The lists exist only after Start, so setters called earlier just store their flags.
        if (dynWidgetList == null) {
            return;
        }

        foreach(UIWidget ow in dynWidgetList) {
            ow.enabled = mVisible;
        }
        foreach (UIWidget ow in fixedWidgetList) {
            ow.enabled = mVisible && fixedDataVisible;
        }

        // The text label and the bar never show together; the label appears only when the bar is
        // off.
        lblCharHealth.enabled = mVisible && fixedDataVisible && !_showbar && _showhealth;

        barCharHealth.enabled = mVisible && fixedDataVisible && _showbar && _showhealth;
    }

    void LateUpdate () {
		if (target==null) return;
		mPos = mGameCam.WorldToViewportPoint(target.position + Vector3.up*2.0f);

		// On screen only when in front of the camera (z > 0) and strictly inside the 0..1 viewport
		// on both axes.
		bool vis = mPos.z > 0.0f && mPos.x > 0.0f && mPos.x < 1.0f && mPos.y > 0.0f && mPos.y < 1.0f;
		if (mVisible != vis) {
			mVisible = vis;
            updateVisibility();
		}

		if (mVisible) {
			mPos = mUICam.ViewportToWorldPoint(mPos);
			// Zeroing z keeps the overlay on the UI plane.
			mPos.z = 0.0f;
			mTrans.position = mPos;
			NGUITools.MakePixelPerfect(mTrans);
		}
	}

    public int checkValueModification() {
        int bula = bcb.data.chara.attr("cLE", false);
        int buae = bcb.data.chara.attr("cAE", false);
        int ret = 0;
        if (bula != leold) {
            // Only the cLE delta is returned; for example, cLE going from 30 to 22 returns -8 and
            // spawns a label in mycol.
            ret = bula - leold;
            InstanceModified(bula - leold, LEmod, "fighttxt_deltale", 0f, true);
        }
        if (buae != aeold) {
            // When a cLE label was spawned in the same call, the cAE label starts 35 units lower
            // so the two don't overlap.
            InstanceModified(buae - aeold, AEmod, "fighttxt_deltaae", ret != 0? -35:0f);
        }
        leold = bula;
        aeold = buae;
        updateHealth();
        return ret;
    }

    void updateHealth() {
        float le = (float)bcb.data.chara.attr("LE", false);
        float curl = (float)leold;
        float rle = curl / le;

        // The first threshold that rle*100 reaches picks the text; for example, a ratio of 0.5
        // gives 50, which first reaches 40 and selects fighttxt_health_40.
        int[] vals = { 100,80,60,40,25,10,0};
        string postext = string.Empty;
        foreach(int i in vals) {
            if (rle * 100 >= i) {
                postext = LanveLio.Loca("fighttxt_health_" + i);
                break;
            }
        }
        
        // Since 0 matches any non-negative ratio, the percentage fallback is reached only for a
        // negative or NaN ratio.
        if (postext==string.Empty) {
            postext = Mathf.RoundToInt(rle * 100) + "%";
        }

        lblCharHealth.text = postext;
        barCharHealth.fillAmount = rle;
    }

    public void communicateMessage(string msg) {
        InstanceModified(0, Message, msg, -35 * dynWidgetList.Count);
    }

    void InstanceModified(int diff, GameObject which, string textbase, float offset=0f, bool usemycol=false) {
        GameObject tgt = NGUITools.AddChild(gameObject, which);

        tgt.transform.localScale = Vector3.one * 24;
        UILabel lbl = tgt.GetComponent<UILabel>();
        lbl.text = LanveLio.Loca(textbase, (diff>0?"+":"-"), Mathf.Abs(diff));
        
        if (usemycol) {
            lbl.color = mycol;
        }

        tgt.transform.localPosition += Vector3.up * offset;
        // Over 2 seconds the label moves to local height 80 and fades to alpha 0.6.
        TweenPosition.Begin(tgt, 2.0f, Vector3.up*80f);

        Color tcol = lbl.color;
        tcol.a = 0.6f;
        TweenColor tw = TweenColor.Begin(tgt, 2.0f, tcol);

        dynWidgetList.Add(lbl);

        // The end of the colour tween removes the label from dynWidgetList and destroys its
        // object.
        tw.onFinished = (UITweener tw2) => {
            dynWidgetList.Remove(lbl);
            Destroy(tgt);
        };
        
    }
}
