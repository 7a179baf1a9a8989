/*
 * Window that shows which of the nine main-quest map pieces the party holds, and the false piece,
 * and writes the count of held pieces to quest state each time it opens.
 */
using UnityEngine;
using PRIVIVAN;
using DSA.Table;
using PRIVIVAN.Model;

public class MainquestMapDisplay : WindowControl {
	private static MainquestMapDisplay mInst;
	public UISprite[] realpiece;
	public UISprite falsepiece;
	
	void Start() {
		mInst = this;
    }
	
	public static void show() {
        mInst.showWindow();
    }
    
    public override void showWindow(){
        base.showWindow();
        SchickmapState sms = MCP.cp.schickmap;
        int p = 0;
		// For example, holding pieces 0, 3 and 5 activates those three sprites and stores
		// mappieces as 3.
		for(int i = 0; i < 9; i++){
		    NGUITools.SetActive(realpiece[i].gameObject,sms.hasMappart[i]);
		    p += sms.hasMappart[i]?1:0;
		}
		MCP.cp.setQuestState("mappieces",p);
		NGUITools.SetActive(falsepiece.gameObject,sms.hasFalsePiece);
    }
    
    
    public void closeMapdisp() {
        closeWindow();
    }
    
    /// <summary>
    /// Closing only hides the window.
    /// </summary>
    public override void closeWindow() {
            hideWindow();
    }
}
