/*
 * Runs a text dialog with several input fields through one shared instance set in Start. ShowInput
 * fills the fields and their labels pairwise from the given lists. If a list's count differs from
 * the configured count, it logs an error and that set keeps its old contents. Every dismissal
 * hides the window and hands all current field texts, in field order, to the stored callback with
 * a success flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftyTextInputBox : WindowControl {
    protected static CraftyTextInputBox mInst;

    public delegate void Callback(bool success,List<string> values);
    private Callback cb;

    public UILabel message;
    public List<UIInput> inputTexts;
    public List<UILabel> inputTextsLabels;

    void Start() {
        mInst = this;
    }


    public static void Show(string msg, List<string> initialTexts,List<string> inputTextsDescriptions, Callback _cb) {
        mInst.ShowInput(msg, initialTexts, inputTextsDescriptions, _cb);
    }


    public void ShowInput(string msg, List<string> initialTexts, List<string> inputTextsDescriptions, Callback _cb) {
        showWindow();
        message.text = msg;
        // The initial texts must match the configured inputs one to one; otherwise no field is
        // changed.
        if (inputTexts == null || initialTexts == null || inputTexts.Count != initialTexts.Count) {
            Debug.LogError("Number of input text boxes doesn't match the number of initial input texts.");
        } else {
            for (int i = 0; i < inputTexts.Count; i++) {
                inputTexts[i].text = initialTexts[i];
            }
        }
        if (inputTextsLabels == null || inputTextsDescriptions == null || inputTextsLabels.Count != inputTextsDescriptions.Count) {
            Debug.LogError("Number of input text labels doesn't match the number of description texts.");
        } else {
            for (int i = 0; i < inputTextsLabels.Count; i++) {
                inputTextsLabels[i].text = inputTextsDescriptions[i];
            }
        }
        cb = _cb;
    }
    public void OnConfirm() {
        // The confirm button does nothing while any field is empty.
        if (inputTexts.TrueForAll(item => !string.IsNullOrEmpty(item.text))) {
            OnDismissWindow(true);
        }
    }
    public void OnCancel() {
        OnDismissWindow(false);
    }

    private void OnDismissWindow(bool success){
        hideWindow();
        if (cb != null) {
            List<string> userInputValues = new List<string>();
            // Cancelled dismissals also receive the current texts.
            inputTexts.ForEach(item => userInputValues.Add(item.text));
            cb(success, userInputValues);
        }
    }

    public override void closeWindow() {
        OnDismissWindow(false);
    }
    /// <summary>
    /// The return key dismisses with success without the empty-field check that OnConfirm applies.
    /// </summary>
    public override void HandleReturn(){
        OnDismissWindow(true);
    }
}
