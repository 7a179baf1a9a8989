/*
 * Arranges the CharacterView slots of the portrait bar for a Party and gives other code static
 * calls to add, remove, refresh and reorder them. connectPartyToUI must run first: it stores the
 * party, binds child views to characters in order and builds cvl. reorga then lays slots out left
 * to right and refreshes them, and sortToXPos and CheckCanAct change the order in the party lists
 * and call it again. Static calls go through mInst, set in Start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PRIVIVAN.Model;

public class DDCharacters : MonoBehaviour {
	private readonly Logger log = new Logger(typeof(DDCharacters));

	private const float			canActCheckInterval = 1.0f;

	public float				width 			= 87;
	public float				spacing			= 10;
	public float				spacingnpc		= 30;
	
	public float				zSortStepping	= 10.0f;
	
	/// <summary>
	/// Maps character id to its view; empty slots from connectPartyToUI get keys -1, -2 and so on,
	/// and a slot keeps its key after RemoveCharacter.
	/// </summary>
	private Dictionary<int, CharacterView>				cvl;
	private Party										cp;
	
	public float				fixedTop;
	public float				deltaX;
	
	public static bool	lockDrag;

	private float TimeLastCanActCheck { get; set; }

	// Singleton-Pattern
	private static DDCharacters mInst = null;

	private void Start()
	{
		// Every static method uses this instance, so they need Start to have run.
		mInst = this;

		// Force first check run in the next interval.
		TimeLastCanActCheck = Time.realtimeSinceStartup - canActCheckInterval;
	}
	
	public void FixedUpdate()
	{
		// Check if a character can act and move it, if another is first in party list and cannot act.
		if (Time.realtimeSinceStartup > TimeLastCanActCheck + canActCheckInterval)
		{
			// Runs about once per second of real time.
			CheckCanAct();

			TimeLastCanActCheck = Time.realtimeSinceStartup;
		}
	}

	private void reorga()
	{
		float xpos = 0;
		float zpos = -80;
		
		// Fixed
		for(int i = 0; i < cp.ap.character.Count; i++)
		{
			PlayerCharacter pc = cp.ap.character[i];
			// Each slot sits width + spacing further right and zSortStepping deeper: with defaults
			// x is 0, 97, 194 and z is -80, -70, -60.
			cvl[pc.id].moveTo(new Vector3(xpos, fixedTop, zpos));
			
			xpos += width + spacing;
			zpos += zSortStepping;
		}
		
		// Party-Chars
		for(int i = 0; i < cp.partypart.Count; i++)
		{
			// The part at index activeParty is skipped; the others follow the cp.ap characters.
			if (cp.activeParty == i) continue;
			
			List<PlayerCharacter> chars = cp.partypart[i].character;
			for(int j = 0; j < chars.Count; j++)
			{	
				cvl[chars[j].id].moveTo(new Vector3(xpos, fixedTop, zpos));
				
				xpos += width + spacing;
				zpos += zSortStepping;
			}
		}
		
		
		// reserve space for resurrection/unconscious
		xpos += spacingnpc;

		// Empty
		foreach(var cv in cvl.Values)
		{
			// After an extra spacingnpc gap, empty slots come last, in cvl enumeration order.
			if (cv.basechar == null)
			{
				cv.moveTo(new Vector3(xpos, fixedTop, zpos));
				
				xpos += width + spacing;
				zpos += zSortStepping;
			}
		}
		
		updateCharacterView();
		
		UpdateCameraHeights();
	}
	
	public static void reorganizeDDChars()
	{
		mInst.reorga();
	}
	
	public void connectPartyToUI(Party p)
	{
		lockDrag = false;
		
		cp = p;
		
		// since monobehaviours cannot have a constructor, setting up this as singleton is impossible.
		CharacterView[] _cvl = GetComponentsInChildren<CharacterView>(true);

		List<CharacterView> cvlist = new List<CharacterView>(_cvl);
		cvl = new Dictionary<int, CharacterView>();
		
		
		int pm = 0;
		int pmi = 0;
		int neg = -1;
		
		for(int i = 0; i < cvlist.Count; i++)
		{
			// pm walks the party parts and pmi the position inside the current one; when pmi
			// passes its end, pm moves to the next part.
			if (p.partypart.Count > pm && p.partypart[pm].character.Count <= pmi)
			{
				pm++;
				pmi = 0;
			}
			
			// too many char slots, rest reserved for companions/hirelings/resurrection
			if (!(p.partypart.Count > pm && p.partypart[pm].character.Count > pmi))
			{
				cvlist[i].basechar = null;
				cvl.Add(neg, cvlist[i]);
				
				--neg;
			}
			else
			{
				cvlist[i].basechar = p.partypart[pm].character[pmi];
				// A character with id -1 or an id already in cvl gets the first free key at or
				// above its slot index, e.g. slot 3 with keys 3 and 4 taken gets 5.
				if (cvlist[i].basechar.id == -1 || cvl.ContainsKey(cvlist[i].basechar.id))
				{
					int id = i;
					
					while(cvl.ContainsKey(id))
					{
						++id;
					}
					
					cvlist[i].basechar.id = id;
				}
				cvl.Add(cvlist[i].basechar.id, cvlist[i]);
			}
			
			pmi++;
		}
		
		reorga(); 
	}
	
	public static void updateCharacterView(bool forcepic = false)
	{
		foreach(var i in mInst.cvl.Values)
		{
			i.updateView(forcepic);
		}
	}

	private void UpdateCameraHeights()
	{
		// The leader's size attribute sets the y midpoint of the bob cameras: size 180 gives 0.8.
		float height = MCP.ActivePartyLeader.attr("size")/100f - 1f;
		SetBobCamYMidpoint(MCP.TownCam, height);
		SetBobCamYMidpoint(MCP.DungeonCam, height);
	}

	private void SetBobCamYMidpoint(Camera camera, float height)
	{
		var bobs = new List<BobCamera>(camera.GetComponents<BobCamera>());
		// Only a BobCamera on the y axis is changed; a camera without one is left alone.
		BobCamera yBobCamera = bobs.Find(item => item.axis == BobCamera.Axis.y);
		if (yBobCamera != null)
		{
			yBobCamera.midpoint = height;
		}
	}
	
	public static void updateSingleCharacter(string fullname, bool forcepic = false)
	{
		foreach(var i in mInst.cvl.Values)
		{
			// Matches by long name and refreshes only the first hit.
			if (i.basechar != null && i.basechar.longname == fullname)
			{
				i.updateView(forcepic);
				return;
			}
		}
	}
	
	public static void setPartyEditMode(bool activate)
	{
		foreach(var i in mInst.cvl.Values)
		{
			i.setPEMode(activate);
		}
	}

	public static List<CharacterView> charViewList
	{
		get
		{
			return new List<CharacterView>(mInst.cvl.Values);
		}
	}
	
	public static void AddCharacter(PlayerCharacter pc)
	{
		if (pc == null)
			return;

		try 
		{
			// Non-companions join the party with future effects cleared at the current time;
			// companions only get a slot.
			if (!pc.isCompanion)
			{
				pc.ClearFutureEffects(TimeController.cp.ctime);
				MCP.cp.addCharacter(pc);
			}
			
			foreach(int id in mInst.cvl.Keys)
			{
				if(mInst.cvl[id].basechar == null)
				{
					mInst.cvl[id].basechar = pc;
					// pc.id takes the key of the first empty slot found, keeping cvl keyed by id;
					// with no empty slot the character gets no view.
					pc.id = id;
					
					mInst.cvl[id].updateView();
					
					if (!pc.isCompanion)
					{
						mInst.cvl[id].setPEMode(true);
					}
					
					break;
				}	
			}
			
			updateCharacterView();
		}
		catch(RPGException e)
		{
			Messagebox.showWarn(e.Message);
		}
	}
	
	public static void RemoveCharacter(PlayerCharacter pc)
	{
		if (pc == null)
		{
			Debug.LogWarning("Wrong call for DDCharacters.RemoveCharacter (" + pc + ")");
			return;
		}
		
		bool ok = false;
		foreach(int id in mInst.cvl.Keys)
		{
			// Matched by id, not by reference.
			if(mInst.cvl[id].basechar != null && mInst.cvl[id].basechar.id == pc.id)
			{
				// The only way to update the CharacterView on this call is -
				// forced dirty. little innocent thing fixes all problems.
				mInst.cvl[id].basechar = null;
				mInst.cvl[id].dirty = true;
				
				ok = true;
				mInst.cvl[id].updateView();
				
				break;
			}	
		}
			
		
		if (!ok)
		{
			Debug.LogWarning("did not find PlayerCharacter " + pc + " in Visible list");
		}
	}
	
	private void sortToXPos(int charid, float xpos)
	{
		xpos += deltaX;
		
		int index = 0;
		
		// Each slot spans width + spacing, 97 by default: x 200 with four characters gives index
		// 2, x from 290 up gives the last index, and x of 0 or less gives 0.
		if (xpos > 0 && xpos < (cp.ap.character.Count - 1) * (width + spacing) - 1)
		{
			index = Mathf.FloorToInt(xpos / (width + spacing));
		}
		else if (xpos > 0)
		{			
			index = cp.ap.character.Count - 1;
		}
		
		int oldpos = cp.ap.character.IndexOf(cvl[charid].basechar);
		if (index != oldpos)
		{
			// The character is removed, then reinserted at index: [A,B,C,D] with A moved to 2
			// gives [B,C,A,D]; an index at the end appends it.
			cp.ap.character.RemoveAt(oldpos);
			
			List<PlayerCharacter> newPCList = new List<PlayerCharacter>(cp.ap.character.Count + 1);

			int i = 0;
			
			while(i < cp.ap.character.Count)
			{
				if(index == i)
				{
					newPCList.Add(cvl[charid].basechar);
					index = -1;
				}
				else
				{
					newPCList.Add(cp.ap.character[i++]);
				}
			}
			
			if (index != -1)
			{
				newPCList.Add(cvl[charid].basechar);
			}

			cp.ap.character = newPCList;
		}
		
		reorga();
	}
	
	public static void sortToX(int charid, float xpos)
	{
		mInst.sortToXPos(charid, xpos);
	}

	private void CheckCanAct()
	{
		bool needReorga = false;

		// Check all parties and move always the first in party list if it cannot act.
		if (cp != null && cp.partypart != null)
		{
			foreach (PartyPart part in cp.partypart)
			{
				if (part.character != null 
					&& part.character.Count > 0
					&& !part.character[0].canAct)
				{
					// search for the first character who can act and move it in place of the first one.
					int swapInd = -1;
					// Only each part's first character is checked; it swaps with the first later
					// character that can act, and stays put if none can.
					for (int i = 1; i < part.character.Count; i++)
					{
						if (part.character[i].canAct)
						{
							swapInd = i;
							break;
						}
					}

					if (swapInd >= 1 && swapInd < part.character.Count)
					{
						PlayerCharacter tmp = part.character[0];
						part.character[0] = part.character[swapInd];
						part.character[swapInd] = tmp;

						needReorga = true;
					}
				}
			}
		}

		// If a change was done, reorganize the character screen.
		if (needReorga)
		{
			log.DebugJG("CheckCanAct() -> reorder necessary.");
			reorga();
		}
	}

	private void DumpInventory()
	{
		// only for debugging
		for (int i = 0; i < cp.ap.character.Count; i++)
		{
			PlayerCharacter pc = cp.ap.character[i];
			log.DebugJG("Inventory of " + pc.shortname);
			foreach(KeyValuePair<string, Item> entry in pc.inventory)
			{
				if (entry.Value != null)
				{
					var def = entry.Value.baseitem;
					if (def != null)
					{
						log.DebugJG("(" + entry.Key + "," + entry.Value + ") - IsWeaponDef = " + (entry.Value.baseitem as WeaponDefinition != null) 
							     + ", Slot = " + entry.Value.slot);
					}
				}
			}
			log.DebugJG("-------------");
		}
	}
}
