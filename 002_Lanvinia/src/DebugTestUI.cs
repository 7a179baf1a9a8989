/*
 * Test harness that makes this object NGUI's fall-through target, so clicks that hit no other UI
 * land here. A click opens a radial menu with four entries. Each choice then opens a dialog or the
 * numeric input box, and dialog answers are logged. Choice 0 passes literal long text and seven
 * answers. Choices 2 and 3 pass short ids and differ only in the final flag.
 */
using UnityEngine;

public class DebugTestUI : MonoBehaviour {

    // Use this for initialization
    void Awake() {
        // fallThrough receives events that no other object handles.
        UICamera.fallThrough = gameObject;
    }

    // Update is called once per frame
    void Update() {

    }

    void OnClick() {
        string longtext = "Und wenn die Weissagungen nicht täuschen, dann werden es diesmal viele tausend sein! Es muss auf jeden Fall verhindert werden, dass die Orks bis nach Vilnheim vordringen, weil dann ein Krieg unvermeidlich ist. Ich habe die alten Sagen studiert und bin zu dem Schluss gekommen, dass es am besten ist, wenn man die Orks, vorzugsweise ihren Häuptling, so sehr beeindruckt, dass sie von ihren Plänen ablassen. Eigentlich wäre dazu Zauberei am besten geeignet, aber ihr wisst ja, wie das ist: Zauberer sind entweder inkompetent oder auf der falschen Seite. Also brauchen wir eine andere Methode.";
        // The two arrays are parallel: entry i's id and help text, and i is the choice passed to
        // the callback.
        RadialMenu.i.Show(new string[] { "talk", "trade_buy", "trade_sell", "exithouse" }, new string[] {"help talk", "help buy", "help sell", "help leave"}, 
            (int choice) => {
                switch (choice) {
                    case 0:
                        // Long literal text and seven answers of varying length, some spanning
                        // several lines.
                        Dialog.show(longtext,"", "Hetmann Tronde Torbensson", new string[] { "Antwort A", "Ich bin Antwort B und attraktiver!", "Ich bin die ausführliche Antwort C, die sich mindestens über zwei Zeilen erstrecken wird",
                            "A4","Und noch eine Antwort, die auch als Antwort 5 bekannt sein könnte, und daher vielleicht sogar den Magischen Dreizeiler knacken könnte, aber nur, wenn da wirklich ausreichend Text drin steht.",
                            "Ich bin Nummer 6","und ich die 7"},(int resid)=>{
                            Debug.Log("Result chosen: "+resid);
                        },false);
                        break;
                    case 1:
                        // Range 0 to 25, step 1, start 12; the callback ignores the result.
                        CraftyInputBox.Show("Dies ist eine kurznachricht",0,25,1,12,(bool success,int val)=>{});
                        break;
                    case 2:
                        // Passes short ids for text and speaker with the final flag true; choice 3
                        // repeats this with false.
                        Dialog.show("thorwal1_10","","thorwal_het_hl", new string[] { "Antwort A", "Ich bin Antwort B und attraktiver!", "Ich bin die ausführliche Antwort C, die sich mindestens über zwei Zeilen erstrecken wird"}, (int resid) => {
                            Debug.Log("Result chosen: " + resid);
                        },true);
                        break;
                    case 3:
                        Dialog.show("thorwal1_9","","thorwal_het_hl", new string[] { "Antwort A", "Ich bin Antwort B und attraktiver!", "Ich bin die ausführliche Antwort C, die sich mindestens über zwei Zeilen erstrecken wird" }, (int resid) => {
                            Debug.Log("Result chosen: " + resid);
                        },false);
                        break;
                }
            }, -1f, -1f, -1f); 
    }
}
