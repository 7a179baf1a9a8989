/*
 * Shows one shared message window whose static entry points all work through the instance stored
 * in Start, so they can only be used after that has run. Each call picks the standard or warning
 * background, shows the localized text, and stores an optional callback. A callback runs once when
 * the window closes. Queue mode pages through several messages: closeMessageBox shows the next
 * one, and only after the last one does closeWindow hide the window and call back. For example,
 * show(["a","b"], cb) displays "a"; the first close shows "b"; the second close hides the window
 * and runs cb.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Messagebox : WindowControl {
	public UILabel text;
	public UIAnchor pnla;
	
	public UnityEngine.GameObject bgStandard;
	public UnityEngine.GameObject bgWarning;
	
	private Messagebox.Callback phonehome;
	private Queue<string> messagequeue;
	private static bool qmode;
	public delegate void Callback();
	
	private static Messagebox i = null;
	// Use this for initialization
	private void Start () {
		i = this;
		messagequeue = new Queue<string>();
	}

    private void basicshow(string txt, bool withoffset) {
        if (window != null && text != null) {
            showWindow();
			string xtxt = LanveLio.Loca(txt);
			// Turns the [hl] highlight tags into NGUI colour markup: white for the tagged span,
			// and [-] restores the previous colour.
			xtxt=xtxt.Replace("[hl]", "[FFFFFF]").Replace("[/hl]", "[-]");
			text.text = xtxt;
        }
	}


    public static void show(string txt, bool withoffset = false) {
		// The backgrounds are only switched when both are assigned; otherwise the current one
		// stays as it is.
		if(i.bgStandard != null && i.bgWarning != null) {
			i.bgStandard.SetActive(true);
			i.bgWarning.SetActive(false);
		}
        i.basicshow(txt, withoffset);
        // Clears any callback left by an earlier call, so closing this message calls nothing.
        i.phonehome = null;
        Messagebox.qmode = false;
	} 
	
	
	public static void showWarn(string txt, bool withoffset = false) {
		if(i.bgStandard != null && i.bgWarning != null) {
			i.bgStandard.SetActive(false);
			i.bgWarning.SetActive(true);
		}
		i.basicshow(txt, withoffset);
		i.phonehome = null;
		Messagebox.qmode = false;
	}



    public static void show(string txt, Messagebox.Callback cb, bool withoffset = false) {
		if(i.bgStandard != null && i.bgWarning != null) {
			i.bgStandard.SetActive(true);
			i.bgWarning.SetActive(false);
		}
        i.basicshow(txt, withoffset);
        i.phonehome = cb;
        Messagebox.qmode = false;
    } 
	
	public static void show(string[] queue, Messagebox.Callback cb, bool withoffset = false) {
		if(i.bgStandard != null && i.bgWarning != null) {
			i.bgStandard.SetActive(true);
			i.bgWarning.SetActive(false);
		}
		for(int a=0;a<queue.Length;a++) {
			i.messagequeue.Enqueue(queue[a]);
		}
        // The first message is shown at once and the rest stay queued for closeMessageBox.
        i.basicshow(i.messagequeue.Dequeue(), withoffset);
        i.phonehome = cb;
        Messagebox.qmode = true;
    } 

    public static void showWarn(string txt, Messagebox.Callback cb, bool withoffset = false) {
		if(i.bgStandard != null && i.bgWarning != null) {
			i.bgStandard.SetActive(false);
			i.bgWarning.SetActive(true);
		}
        i.basicshow(txt, withoffset);
        i.phonehome = cb;
        Messagebox.qmode = false;
    }

    public static void enqueueMessage(string txt) {
        // While the window is hidden, the message opens a one-item queue with no callback; while
        // it is visible, the message waits in the queue.
        if (!i.isVisible) {
            show(new string[] { txt }, null);
        } else
            i.messagequeue.Enqueue(txt);
    }

    public override void closeWindow() {
        hideWindow();

        if (phonehome != null) {
            // The callback is cleared before it is invoked, so a callback that opens a new box
            // with its own callback keeps that new one.
            Messagebox.Callback cb = phonehome;
            phonehome = null;
            try {
                cb();
            } catch (System.Exception ex) {
                MCP.LogError("Error calling Messagebox Callback: "+ex.Message);
            }
        }
        
        // Messages queued through enqueueMessage during a non-queue message are shown next, and
        // queue mode is switched on for them.
        if(!qmode && messagequeue.Count>0) {
        	qmode = true;
        	i.basicshow(messagequeue.Dequeue(),false);
        }
    }
    
    public void closeMessageBox() {
    	if(qmode && messagequeue.Count > 0) {
    		i.basicshow(messagequeue.Dequeue(),false);
    	} else closeWindow();
    }
}
