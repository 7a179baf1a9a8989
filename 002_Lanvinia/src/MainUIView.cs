/*
 * Drives the six icon buttons of the main screen, three on the right and three on the left, each
 * paired with an action string that updateButtonSet rewrites whenever the UI mode changes. Clicks
 * and tooltips arrive by button GameObject name, are mapped back to an action string through
 * GetActionByName, and are then dispatched to battle commands, party split, unite or switch, map
 * pause or forced march, or menu screens through HandleRMClick. The view also registers itself as
 * the NGUI fall-through receiver, so clicks on empty screen space can open the location menu. The
 * action strings start empty until updateButtonSet runs.
 */
using System;
using UnityEngine;

public class MainUIView : MonoBehaviour {

/// <summary>
/// Set in OnEnable, so it points at the most recently enabled instance.
/// </summary>
public static MainUIView mInst;

public UICraftyImageButton icButton1;
public UICraftyImageButton icButton2;
public UICraftyImageButton icButton3;
public UICraftyImageButton icLeftButton1;
public UICraftyImageButton icLeftButton2;
public UICraftyImageButton icLeftButton3;

/// <summary>
/// Action strings for the right buttons; an empty string means the button has no action, and
/// clicking it ends in the warning in HandleRMClick.
/// </summary>
string action1 = string.Empty;
string action2 = string.Empty;
string action3 = string.Empty;
	
string leftaction1 = string.Empty;
string leftaction2 = string.Empty;
string leftaction3 = string.Empty;

/// <summary>
/// Until updateButtonSet is called this holds the enum default, town, because town is the first
/// member.
/// </summary>
UIType currentUI;

/// <summary>
/// In updateRightside, town and dungeon share the magic and party branch, and in updateLeftside
/// dungeon and map share the questbook and settings branch.
/// </summary>
public enum UIType {
    town,
    dungeon,
    map,
    battle,
    none
}
	

void OnEnable() {
    mInst = this;
    // NGUI sends events that hit no collider to fallThrough, which is how OnClick below receives
    // clicks on empty space.
    UICamera.fallThrough = gameObject;
}

public void OnClick() {
    // In NGUI, touch id -1 is the left mouse button, so right and middle clicks are ignored.
    if (UICamera.currentTouchID == -1) {
        // The location menu opens only with no active control, no focused text input, no open
        // window, no map view and no movement lock.
        if (MCP.mInst != null && MCP.mInst.currentControl == null && !UICamera.inputHasFocus
            && WindowManager.OpenCount == 0 && !(MCP.mInst.currentLocation is MapView)
			&& !MCP.lockMovementScene) {
            MCP.mInst.currentLocation.ShowMenu();
        }
        
        // This forwarding does not depend on the checks above, so the marketplace receives every
        // left click that falls through.
        if (MCP.mInst.currentControl is TraderMarketplace){
            MCP.mInst.currentControl.OnClick();
        }
	}
}


void OnShowQuestbook() {
    QuestbookControl.show();
}

void OnShowSettings() {
    SettingsScreen.mInst.showSettings();
}

void OnShowMap() {
    if (MCP.mInst.currentLocation is TownView) {
        MCP.mInst.LoadMap(MCP.mInst.currentLocation.intname, "landroutes");
    }
}

void OnUseMagic() {
    if (MCP.mInst.currentControl == null) {
        MCP.mInst.currentLocation.handleUseMagic();
    }
}

/// <summary>
/// Routes menu ids to screens; it also serves as the fallback for any icon action that OnIconClick
/// does not handle itself.
/// </summary>
public void HandleRMClick(string id) {
    switch (id) {
        case "questbook":
        OnShowQuestbook();
        break;
        case "magic":
        OnUseMagic();
        break;
        case "travelmap":
        OnShowMap();
        break;
        case "settings":
        OnShowSettings();
        break;
        default:
        Debug.LogWarning("No Default handling for RM-Menu id " + id);
        break;
    }
}

void OnBattleAction(string act) {
    // Battle commands are refused outside battle, even though OnIconClick checks inBattle too.
    if (MCP.mInst != null && MCP.cp.inBattle) {
        switch (act) {
            case "secure":
            MCP.mInst.battle.ExecMoveCurrentToQueueEnd();
            break;
            case "skip":
            // Skipping an AI-controlled character's turn first asks for confirmation, and execWait
            // runs only if the player accepts.
            if (MCP.cp.bs.curChar.aicontrolled) {
                Confirmbox.askWarning(
                    "battletext_skipaicontrolled",
                    (bool ok) => {
                        if (ok) {
                            MCP.mInst.battle.execWait();
                        }
                    },
                    true
                );
            } else {
                MCP.mInst.battle.execWait();
            }
            break;
            case "autobattle":
            MCP.mInst.battle.ExecAutoBattle();
            break;
            case "repeataction":
            MCP.mInst.battle.ExecRepeatLastAttack();
            break;
        }
    } else {
        Debug.LogWarning(string.Format("Failed OnBattleAction( {0} ): Not in Battle", act));
    }
}

/// <summary>
/// Every comparison is made without else, so if two buttons shared a name the last match would win,
/// with left over right; an unknown name yields an empty string.
/// </summary>
string GetActionByName(string whichname) {
    string act = string.Empty;
    if (whichname == icButton1.name) {
        act = action1;
    }
    if (whichname == icButton2.name) {
        act = action2;
    }
    if (whichname == icButton3.name) {
        act = action3;
    }
    if (whichname == icLeftButton1.name) {
        act = leftaction1;
    }
    if (whichname == icLeftButton2.name) {
        act = leftaction2;
    }
    if (whichname == icLeftButton3.name) {
        act = leftaction3;
    } 
    return act;
}
/// <summary>
/// Unlike GetActionByName, this returns the first match in the order right 1 to 3 and then left 1
/// to 3, and null for an unknown name.
/// </summary>
UICraftyImageButton GetIconByName(string whichname) {
    if (whichname == icButton1.name) {
        return icButton1;
    } else if (whichname == icButton2.name) {
        return icButton2;
    } else if (whichname == icButton3.name) {
        return icButton3;
    } else if (whichname == icLeftButton1.name) {
        return icLeftButton1;
    } else if (whichname == icLeftButton2.name) {
        return icLeftButton2;
    } else if (whichname == icLeftButton3.name) {
        return icLeftButton3;
    } 
    return null;
}



/// <summary>
/// bvalue true means the pointer entered the icon; the tooltip text is the localized key for the
/// icon's current action.
/// </summary>
public void OnIconTooltip(ForwardEvent.Container dt) {
    if (dt.bvalue) {
        LanveLio loca = LanveLio.instance;
        
        string act = GetActionByName(dt.sender.name);
        switch (act) {
            case "switch":
            UICraftyTooltip.ShowText(loca.Get("text_switchgroup"), string.Empty);
            break;
            case "divide":
            UICraftyTooltip.ShowText(loca.Get("text_dividegroup"), string.Empty);
            break;
            case "unite":
            UICraftyTooltip.ShowText(loca.Get("text_unitegroup"), string.Empty);
            break;
            case "magic":
            UICraftyTooltip.ShowText(loca.Get("text_usemagic"), string.Empty);
            break;
            case "march":
            UICraftyTooltip.ShowText(loca.Get("maptext_forcedmarch"), string.Empty);
            break;
            case "break":
            UICraftyTooltip.ShowText(loca.Get("maptext_pause"), string.Empty);
            break;
            case "questbook":
            UICraftyTooltip.ShowText(loca.Get("text_questbook"), string.Empty);
            break;
            case "settings":
            UICraftyTooltip.ShowText(loca.Get("text_settings"), string.Empty);
            break;
            case "travelmap":
            UICraftyTooltip.ShowText(loca.Get("text_loading_map"), string.Empty);
            break;
            case "secure":
            UICraftyTooltip.ShowText(loca.Get("tooltip_battle_wait_til_end"), string.Empty);
            break;
            case "skip":
            UICraftyTooltip.ShowText(loca.Get("tooltip_battle_skip_attack"), string.Empty);
            break;
            case "repeataction":
            UICraftyTooltip.ShowText(loca.Get("tooltip_battle_repeat_attack"), string.Empty);
            break;
            case "autobattle":
            UICraftyTooltip.ShowText(loca.Get("tooltip_battle_auto_mode"), string.Empty);
            break;
            default:
                // Also reached for icons whose action string is empty, such as a hidden third
                // button.
                Debug.Log("Icon Tooltip on for Unknown Object " + dt.sender, dt.sender);
            break;
        }
    } else {
        // A null text clears the tooltip.
        UICraftyTooltip.ShowText( null, string.Empty );
    }
}

/// <summary>
/// A click counts only when it is a left click on a known, enabled icon.
/// </summary>
public void OnIconClick(GameObject sender) {
    MultiPartyHandling mph = MCP.mInst.mph;
    UICraftyImageButton b = GetIconByName(sender.name);
    string action = GetActionByName(sender.name); 
    if (UICamera.currentTouchID == -1 && b != null && b.isEnabled) {
        // While window movement is locked, every icon click is dropped except magic while the
        // CharacterScreen is the topmost window.
        if (WindowManager.lockmove){
            if (!(WindowManager.TopmostWindow is CharacterScreen && action =="magic")){ //exception for charscreen pturn
                return;
            }
        }
        

        switch (action) {
            case "divide":
            mph.splitParty();
            break;
            case "switch":
            MCP.mInst.currentLocation.SwitchCurrentParty();
            break;
            case "unite":
            mph.uniteParty();
            break;
            case "magic":
            OnUseMagic();
            break;
            case "break":
            OnMapPause();
            break;
            case "march":
            OnMapMarch(b);
            break;
            // These four ids come from the battle layouts of both sides: autobattle on the right,
            // and secure, skip and repeataction on the left.
            case "secure": case "skip": case "repeataction": case "autobattle":
            if (MCP.cp.inBattle){
                OnBattleAction(action);
            }
            else {
                Debug.LogWarning("Battleaction out of battle");
            }
            break;
    
            // This covers questbook, travelmap and settings from the left side; an empty action
            // logs a warning there.
            default:
            HandleRMClick(action);
            break;
        }
    }

}

public void OnMapPause() {
    if (MCP.mInst.currentLocation is MapView) { //if pause is clicked in map
        (MCP.mInst.currentLocation as MapView).askPause();
    }
}
/// <summary>
/// Forced march follows the toggle state of the pressed button, which map mode makes a toggle.
/// </summary>
public void OnMapMarch(UICraftyImageButton sender) {
    if (MCP.mInst.currentLocation is MapView) {
        (MCP.mInst.currentLocation as MapView).setForcedMarch(sender.isDown);
    }
}

/// <summary>
/// partiesInRange is the number of other parties near the current location; only the town and
/// dungeon branch uses it.
/// </summary>
public void updateRightside(int partiesInRange = 0) {
    // Hiding the buttons leaves their action strings unchanged.
    if (currentUI == MainUIView.UIType.none) {
        icButton1.gameObject.SetActive(false);
        icButton2.gameObject.SetActive(false);
        icButton3.gameObject.SetActive(false);
    } else if (currentUI == UIType.map) {
        action1 = "break";
        icButton1.SetIcon("sleep");
        icButton1.gameObject.SetActive(true);
        
        action2 = "march";
        icButton2.SetIcon("hike");
        icButton2.gameObject.SetActive(true);
        icButton2.isToggle = true;
        
        
        // Map buttons are clickable only when no control is active.
        icButton1.isEnabled = MCP.mInst.currentControl == null;
        icButton2.isEnabled = MCP.mInst.currentControl == null;
        icButton3.gameObject.SetActive(false);
    } else if ( currentUI == UIType.battle) {
        action1 = "autobattle";
        icButton1.SetIcon("autobattle");
        icButton1.isEnabled = true;
        // The autobattle toggle is reset to up every time the battle layout is applied.
        icButton1.isToggle = true;
        icButton1.isDown = false;
        icButton1.gameObject.SetActive(true);
        
        action2 = action3 = string.Empty;
        icButton2.gameObject.SetActive(false);
        icButton3.gameObject.SetActive(false);
    } else {
        // This branch handles town and dungeon: magic, then party management on buttons 2 and 3.
        action1 = "magic";
        icButton1.SetIcon("magic");
        
        icButton1.isEnabled = MCP.mInst.currentControl == null;
        icButton2.isEnabled = MCP.mInst.currentControl == null;
        icButton3.isEnabled = MCP.mInst.currentControl == null;
        
        icButton1.gameObject.SetActive(true);
        icButton2.gameObject.SetActive(true);
        icButton2.isToggle = false;
		int ngroups = MCP.cp.partypart.Count;
		int nchars = MCP.cp.ap.character.Count;

		// Worked cases: one group gives divide only; several groups, none in range and more than
		// one character give divide plus switch; several groups, none in range and a single
		// character give switch on button 2 with button 3 hidden; any party in range gives unite
		// plus switch.
		if (ngroups == 1) {
			icButton2.SetIcon("party_divide");
			action2 = "divide";
			icButton3.gameObject.SetActive(false);
			action3 = string.Empty;
		} else {
			if (partiesInRange == 0 && nchars > 1) {
				icButton2.SetIcon("party_divide");
				action2 = "divide";
			} else if (partiesInRange == 0) {
				icButton2.SetIcon("party_change");
				//action1 is already magic: leave this as switch
				action2 = "switch";
			} else {
				icButton2.SetIcon("party_merge");
				action2 = "unite";
			}
            // Button 3 offers switch only when button 2 is not already switch, so switch never
            // appears twice.
            if (action2 != "switch") {
                icButton3.gameObject.SetActive(true);
                icButton3.SetIcon("party_change");
                action3 = "switch";
            } else {
                action3 = string.Empty;
                icButton3.gameObject.SetActive(false);
            }
		}
    }
}


/// <summary>
/// Town shows questbook, settings and the travel map, with the map disabled while a control is
/// active; battle shows secure, skip and repeat; every other mode shows questbook and settings and
/// hides button 3.
/// </summary>
public void updateLeftside() {
    if( currentUI == UIType.town ) {
        icLeftButton1.SetIcon("questbook");
        leftaction1 = "questbook";
        icLeftButton1.isEnabled = true;
        icLeftButton2.SetIcon("settings");
        leftaction2 = "settings";
    icLeftButton2.isEnabled = true;
        icLeftButton3.gameObject.SetActive(true);
        icLeftButton3.SetIcon("worldmap");
        leftaction3 = "travelmap";
        icLeftButton3.isEnabled = MCP.mInst.currentControl == null;
    
    }else{
        if( (int)currentUI == (int)UIType.battle ) { // only viable in battle
            icLeftButton1.SetIcon("fight");
            leftaction1 = "secure";
            icLeftButton1.isEnabled = true;
            icLeftButton2.SetIcon("sleep");
            leftaction2 = "skip";
            icLeftButton2.isEnabled = true;
            icLeftButton3.gameObject.SetActive(true);
            icLeftButton3.SetIcon("reload");
            leftaction3 = "repeataction";
            
        
        }else{
            icLeftButton1.SetIcon("questbook");
            leftaction1 = "questbook";
            icLeftButton1.isEnabled = true;
            icLeftButton2.SetIcon("settings");
            leftaction2 = "settings";
            icLeftButton2.isEnabled = true;
        
            icLeftButton3.gameObject.SetActive(false);
        }
    }
}

/// <summary>
/// Stores the mode and then rebuilds both sides; the party count is 0 when there is no location or
/// no partiesInRange list.
/// </summary>
public void updateButtonSet(UIType uitype) {
    currentUI = uitype;
    if (MCP.mInst.currentLocation != null && MCP.mInst.currentLocation.partiesInRange != null) {   
        updateRightside(MCP.mInst.currentLocation.partiesInRange.Count);
    } else {
        updateRightside(0);
    }
    updateLeftside();
}

/// <summary>
/// Rebuilds the current layout again, which refreshes the isEnabled states that depend on
/// currentControl.
/// </summary>
public void updateButtonSet() {
    updateButtonSet(currentUI);
}
}
