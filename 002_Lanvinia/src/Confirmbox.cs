/*
 * Yes/no prompt window. The static askNormal and askWarning methods show one of two backgrounds
 * and the localized text, then store the callback on the instance set in Awake. Every way of
 * closing ends in closeConfirmBox, which reports true for OK or Return and false for cancel or
 * close.
 */
using UnityEngine;

public class Confirmbox : WindowControl {
    public delegate void Callback(bool ok);
    private static Confirmbox mInst;
    public UILabel text;
    public GameObject bgWarn, bgStd;

    private Callback phonehome = null;

    void Awake() {
        mInst = this;
    }

    void Start() {

    }

    private void basicshow(string txt, bool withoffset) {
        // Without a label assigned, the window is not shown at all.
        if (text != null) {
            text.text = LanveLio.Loca(txt);
            showWindow();
        }
    }

    public static void askNormal(string txt, Callback cb, bool withoffset = true) {
        if (mInst.bgStd != null) {
            mInst.bgStd.SetActive(true);
            if (mInst.bgWarn != null) {
                mInst.bgWarn.SetActive(false);
            }
        }

        mInst.basicshow(txt, withoffset);
        // Stored after showing, replacing any earlier callback.
        mInst.phonehome = cb;
    }

    public static void askWarning(string txt, Callback cb, bool withoffset = true) {
        if (mInst.bgWarn != null) {
            mInst.bgWarn.SetActive(true);
            if (mInst.bgStd != null) {
                mInst.bgStd.SetActive(false);
            }
        }

        mInst.basicshow(txt, withoffset);
        mInst.phonehome = cb;
    }

    public void confirmCancel() {
        closeConfirmBox(false);
    }

    public void confirmOk() {
        closeConfirmBox(true);
    }

    public override void closeWindow() {
        closeConfirmBox(false);
    }

    public override void HandleReturn() {
        closeConfirmBox(true);
    }

    private void closeConfirmBox(bool ok) {
        // Hides before calling back, so the callback can open a new box; exceptions from the
        // callback are logged, not rethrown.
        hideWindow();

        if (phonehome != null) {
            try {
                phonehome(ok);
            }
            catch (System.Exception ex) {
                MCP.LogError("Error calling Confirmbox Callback (" + phonehome + "): " + ex.Message);
                Debug.LogException(ex);
            }
        } else {
            Debug.LogWarning("Confirmbox: Nothing to phone home to");
        }
    }
}
