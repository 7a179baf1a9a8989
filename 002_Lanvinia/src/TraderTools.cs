/*
 * Fills trader pages with item views, 14 per page, and scrolls a draggable panel between pages.
 * fillItems clears the old views, adds one prefab instance per entry, lays out each full page,
 * reports the page count to the trader and snaps the panel to the first page. flipPage moves a
 * 1-based page counter and springs the panel to that page. changeBarterer cycles an index through
 * MCP.cp.ap.character.
 */
using UnityEngine;
using PRIVIVAN.Model;
using System.Collections.Generic;
public class TraderTools : Object {
	public int currentBarterer = 0;
	public int maxBarter = 50;
	public int lastBarter  = 0;
	public int barterCount = 3;
	private CraftyDraggablePanel itemParent;
	private GameObject itemPrefab;
	private List<Transform> pages;
	private int traderMood;
	
	/// <summary>
	/// The counters are set again here to the same values as their initialisers.
	/// </summary>
	public TraderTools(CraftyDraggablePanel ip, GameObject prefab, List<Transform> p) {
		currentBarterer = 0;
		lastBarter  = 0;
		maxBarter = 50;
		barterCount = 3;
		itemParent = ip;
		itemPrefab = prefab;
		pages = p;
	}
	
	public int TraderMood {
		get {
			return traderMood;
		}
		set {
			traderMood = value;
		}
	}
	
	/// <summary>
	/// Destroys the views immediately, including inactive ones, so the new items are not laid out
	/// alongside them.
	/// </summary>
	private void clearPages () {
		itemParent.ResetPosition();
		foreach(Transform t in pages) {
			ItemTradeView[] tvlist = t.GetComponentsInChildren<ItemTradeView>(true);
			for(int i=0;i<tvlist.Length;i++)
				GameObject.DestroyImmediate(tvlist[i].gameObject);
		}
		itemParent.ResetPosition();
	}
	
	public void fillItems(ItemSet theitems, ITrader ths, bool isGlobal=false) {
		clearPages ();
		int itemPerPage = 14;
		int item_progress =0;
		int page_progress=0;
		GameObject itgo = null;
		// pages must hold at least one entry, or this throws.
		Transform currPage = pages[page_progress];
		foreach(ItemSet.ItemEntry it in theitems.entry) {
			
			itgo = NGUITools.AddChild(currPage.gameObject, itemPrefab);
			ItemTradeView itview = itgo.GetComponent<ItemTradeView>();
			
			itview.SetItem(it);
			itview.tr = ths;
			itview.isGlobal = isGlobal;
			item_progress++;
			// Each time a page fills, its table is laid out and filling moves to the next page; if
			// there are no more pages, the remaining entries are dropped.
			if(item_progress % itemPerPage == 0) {
				
				currPage.GetComponent<CSUITable>().Reposition();
				if(itgo.GetComponent<UIPanel>() != null) // needs a panel for clipping, weird things
					Debug.Log ("Panel after Reposition");
				
				page_progress++;
				if(pages.Count <= page_progress)
					break;
				currPage = pages[page_progress];
			}
			if(Mathf.Abs(itemParent.bounds.center.x) > 5000.0f) 
				Debug.Log ("Exceeding bounds at item " + item_progress);
		}
		// because inefficient container, can't update only parts
		if(item_progress % itemPerPage == 0) 
			page_progress--;
		
		// When the count ends on a page boundary, page_progress points one past the last filled
		// page and is reduced first: 20 items give 2 pages, 28 give 2, and 0 give 0.
		ths.setPageCount (page_progress+1);
		if(Mathf.Abs(itemParent.bounds.center.x) > 5000.0f) 
			Debug.Log ("Exceeding bounds before reposition");
		// A final layout covers the partly filled last page.
		currPage.GetComponent<CSUITable>().Reposition();
		if(Mathf.Abs(itemParent.bounds.center.x) > 5000.0f) 
			Debug.Log ("Exceeding bounds after reposition");
		itemParent.ResetPosition();
		forcePagePos(pages[0].position);
		Vector4 currClip = itemParent.panel.clipRange;
		currClip.y = -80; // this is the unit width/height of an item, so make the clipping (a bit less than) include that
		itemParent.panel.clipRange = currClip;
	}
	
	public void forcePagePos(Vector3 pos) {
		Vector3 newPos = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pos);
		// Uses a far stronger spring than flipPage's 12, so the panel jumps to the first page
		// almost at once.
		SpringPanel.Begin(itemParent.gameObject, -newPos, 1200);
	}
	
	public void flipPage(bool usenext, int pageCnt, ref int currentPage) {
		if(usenext) {
			
			// currentPage is 1-based and capped at pageCnt; pages[currentPage-1] is the page
			// shown.
			if(currentPage < pageCnt) {
				currentPage++;
				Vector3 newPos = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage-1].transform.position);
				SpringPanel.Begin(itemParent.gameObject, -newPos, 12);
			}
		} else {
			if(currentPage > 1) {
				currentPage--;
				Vector3 newPos = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage-1].transform.position);
				SpringPanel.Begin(itemParent.gameObject, -newPos, 12);
			}
		}
	}
	
	public void changeBarterer(bool usenext) {
		if(usenext) {
			currentBarterer ++;
			// Wraps around, so stepping past the last index returns to 0 and stepping below 0 goes
			// to the last.
			if(currentBarterer >= MCP.cp.ap.character.Count)
				currentBarterer = 0;
		} else {
			currentBarterer--;
			if(currentBarterer < 0)
				currentBarterer = MCP.cp.ap.character.Count -1;
		}
	}
}
