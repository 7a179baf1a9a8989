/*
 * Loot window. showLootWindow copies an incoming item set into its own loot list, credits money
 * entries straight to party wealth and lays out one view per entry across paged tables. Item views
 * call removeItemFromLoot, which rebuilds the pages but keeps the current one, and autoLoot moves
 * everything into the active character's inventory. Closing goes through confirmCloseLoot, which
 * may ask first, and closeLoot runs the callback passed to show. The instance registers itself in
 * Awake for the static accessors.
 */
using UnityEngine;
using System.Collections;
using PRIVIVAN.Model;

public class LootController :  WindowControl { 

	public GameObject itemPrefab;
	public Transform[] pages;
	public DropCharView[] chars;
	public CraftyDraggablePanel itemParent;

	
	/// <summary>
	/// The page index is 1-based; pageCnt is the number of filled tables.
	/// </summary>
	private int currentPage=1;
	private int pageCnt=1;
	
	public delegate void lootCloseCallback();
	
	private ItemSet loot;

	public static ItemSet remainder { get { return mInst.loot;}}

	private static LootController mInst;
	private bool closeWarn;
	private lootCloseCallback cb;
	


	public void Awake(){
		mInst=this;

	}

	/// <summary>
	/// Works only after some instance's Awake has set mInst.
	/// </summary>
	public static void show(ItemSet what,bool closeWarning=true,lootCloseCallback lcb=null){
		mInst.showLootWindow(what,closeWarning,lcb);
	}

	public void showLootWindow(ItemSet what,bool closeWarning=true,lootCloseCallback lcb=null){
		showWindow();
		MCP.lockMovement = true;
		cb= lcb;
		closeWarn=closeWarning;
		loot=new ItemSet();
		// One portrait slot per party member; surplus slots are hidden.
		for(int ci=0;ci<chars.Length;ci++){
			NGUITools.SetActive(chars[ci].gameObject,MCP.cp.ap.character.Count>ci);
			if(MCP.cp.ap.character.Count>ci) chars[ci].setPC(MCP.cp.ap.character[ci]);
		}

		int wadd=0;
		int i=0;
		// Entries with item id 254 are removed from the caller's set and their counts summed into
		// wealth, e.g. 30 and 12 give 42. The message callback relocks movement only if other
		// items remain.
		while(i<what.entry.Count){
			if(what.entry[i].item.itemid== 254){
				wadd+=what.entry[i].item.count;
				what.entry.RemoveAt(i);
			} else i++;
		}
		if(wadd>0){
			MCP.cp.ap.changeWealth(wadd);
			Messagebox.show(LanveLio.Loca("text_findmoney", LanveLio.LocaPrice(wadd,false," ")),delegate() {
				if(what.entry.Count>0){
					MCP.lockMovement=true;
				}
			});
		}
		
		loot.entry = new System.Collections.Generic.List<ItemSet.ItemEntry>();
		
		i = 0;
		// A non-stackable entry with count above one is split: its source count drops by one and i
		// stays put. For example, count 3 yields three loot entries of 1, and the last one is
		// taken by the else branch. This also changes the caller's set.
		while(i < what.entry.Count){
			ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
			ie.item = new Item(what.entry[i].item);
			if(ie.item.level>0) Debug.Log("Found Item with Level "+ie.item.level);
			if(!ie.item.isStackable && what.entry[i].item.count > 1){
				what.entry[i].item.count--;
				ie.item.count=1;
			}else {
				ie.item.count=what.entry[i].item.count;
				i++;
			}
			
			loot.entry.Add(ie);
		}
		
		updateLootDisplay();
	}

	private void clearPages(){
		foreach(Transform T in pages){
			ItemLootView[] ilvs= T.GetComponentsInChildren<ItemLootView>(true);
			for(int i=0;i<ilvs.Length;i++){
				Destroy(ilvs[i].gameObject);
			}
		}
	}

	private IEnumerator closeLootDelayed(){
		yield return new WaitForEndOfFrame();
		closeLoot();
	}

	/// <summary>
	/// An empty set closes the window one frame later. Otherwise each table takes 14 views, and
	/// after every 14th view the current table is repositioned and the next one is used, but only
	/// if more entries follow.
	/// </summary>
	public void fillItems(ItemSet theitems,bool resetPage=true){
		theitems.cleanup();
		clearPages();
		if(theitems.entry.Count==0){
			StartCoroutine(closeLootDelayed());
			return;
		}
		
		int newpage=14;
		
		int i=0;
		
		int curpage=0;
		
		GameObject newHero;
		Transform p = pages[curpage];
		ItemLootView ilp;
		foreach(ItemSet.ItemEntry kvp in theitems.entry){
			if(kvp.item.count==0) continue;
			newHero = NGUITools.AddChild(p.gameObject, itemPrefab);
			ilp=newHero.GetComponent<ItemLootView>();
			ilp.SetItem(kvp);
			ilp.tr=this;
			// Passed back to removeItemFromLoot as the index into loot.entry.
			ilp.itempos=i;
			ilp.ddReceiverparent=window.gameObject;
			ilp.ddRoot=window.transform;
			++i;
			if(i%newpage==0 && i<theitems.entry.Count){
				// forcerepos next page
				p.GetComponent<CSUITable>().Reposition();
				if(newHero.GetComponent<UIPanel>() != null){
					Debug.Log("Panel after Reposition");
				}
				++curpage;
				p=pages[curpage];
			}
		}
		p.GetComponent<CSUITable>().Reposition();
		itemParent.ResetPosition();
		StartCoroutine(reposTable());
		// pageCnt is recomputed only on a full reset; otherwise the view springs back to the page
		// that was showing.
		if(resetPage){
			pageCnt=curpage+1;
			currentPage=1;
		} else {
			forcePage(currentPage);
		}
	}

	/// <summary>
	/// Repositions every table again after the frame ends, once the new children exist.
	/// </summary>
	private IEnumerator reposTable(){
		yield return new WaitForEndOfFrame();
		foreach(Transform p in pages) {
			p.GetComponent<CSUITable>().Reposition();
		} 
	}
	
	public void removeItemFromLoot(int itempos){
		bool repage=true;
		loot.entry.RemoveAt(itempos);
		if(repage) fillItems(loot,false);
	}
	
	private void updateLootDisplay(){
		fillItems(loot);
	}

	/// <summary>
	/// Takes a 1-based page number, converts that table's world position into itemParent's local
	/// space and springs the panel to its negative. A strength of 12000 jumps almost at once, while
	/// flipPage uses 12 for a visible slide.
	/// </summary>
	public void forcePage(int which){
		Vector3 dif = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[which-1].transform.position);
		SpringPanel.Begin(itemParent.gameObject,-dif,12000);
	}

	/// <summary>
	/// Any sender not named BtNextPage turns back a page; both directions stop at the first and
	/// last page.
	/// </summary>
	public void flipPage(GameObject sender){
		if(sender.name=="BtNextPage"){
			if(currentPage<pageCnt){
				++currentPage;
				Vector3 dif = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage-1].transform.position);
				SpringPanel.Begin(itemParent.gameObject,-dif,12);
			}
		} else {
			if(currentPage>1){
				--currentPage;
				Vector3 dif = itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage-1].transform.position);
				SpringPanel.Begin(itemParent.gameObject,-dif,12);
			}
		}
	}
	
	/// <summary>
	/// Works from the end of the list. Stackable entries are handed out in chunks of at most
	/// itemsPerStack, e.g. 25 with 10 per stack gives 10, 10 and 5. Non-stackable entries lose one
	/// count per pass. An exception is logged and the window still closes.
	/// </summary>
	public void autoLoot(){
		try{
			while(loot.entry.Count>0){
				ItemSet.ItemEntry ie = loot.entry[loot.entry.Count-1];
				if(ie.item.count==0){
					loot.entry.RemoveAt(loot.entry.Count-1);
					continue;
				}
				// give me a single item
				Item thisloot = new Item(ie.item);	
				if(thisloot.isStackable){
					if(ie.item.count > thisloot.baseitem.itemsPerStack){
						thisloot.count=thisloot.baseitem.itemsPerStack;
						ie.item.count-=thisloot.baseitem.itemsPerStack;
					} else {
						thisloot.count=ie.item.count;
						ie.item.count=0;
					}
				}else {
					ie.item.count--;
				}
				if(ie.item.count==0) { // remove if finished
					loot.entry.RemoveAt(loot.entry.Count-1);
				}

				MCP.cp.active().addToInventory(thisloot);
			}
		} catch (System.Exception e){
			Debug.LogError("Failed to Autoloot: "+e.ToString()+"\n"+e.StackTrace);
		}
		
		closeLoot();
	}
	
	/// <summary>
	/// With closeWarn set, a cancelled confirmation keeps the window open.
	/// </summary>
	public void confirmCloseLoot(){
		if(closeWarn) {
			Confirmbox.askWarning("text_confirmlootclose",delegate(bool ok) {
				if(ok) closeLoot();
			},true);
		} else {
			closeLoot();
		}
	}
	
	public void closeLoot(){
		DDCharacters.updateCharacterView(false);//update the right click, for drag&drop
		hideWindow();
		if(cb!=null) cb();
	}

	/// <summary>
	/// Every window close request goes through the confirmation path.
	/// </summary>
	public override void closeWindow(){
		confirmCloseLoot();
	}
}
