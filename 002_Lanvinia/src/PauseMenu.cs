/*
 * Runs the pause window. Opening it shows the main sheet, and the save button is disabled during
 * battle, with a dead party, or during game over. Closing from another sheet returns to the main
 * sheet. Button clicks are dispatched by the clicked object's name.
 */
using UnityEngine;
using System.Collections.Generic;

public class PauseMenu : WindowControl {
	private string cmenu = "main";
	
	public UIPanel mainMenu;
	public SettingsScreen ss;
	
	public UICraftyImageButton btSave;

	private static Dictionary<string,int> ml;
	
	public static PauseMenu inst = null;
	// Use this for initialization
	void Start () {
		inst = this;
	}
	
	void Awake() {
		// Awake runs before Start, so show works as soon as the object is loaded.
		inst = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void showMenu() {
		showWindow();
		displaySheet("main");
	}
	 
	private void displaySheet(string which) {
		btSave.isEnabled = !(MCP.cp.inBattle || MCP.cp.partyIsDead() || MCP.commencingGameover);
		NGUITools.SetActive(mainMenu.gameObject, true);
		cmenu = which;
	}

    public override void closeWindow() {
		if(cmenu == "main") 
			hideWindow();
		else {
			displaySheet("main");
		}
	}
	
	public static void show() {
		inst.showMenu();
	}
	
	private void OnButtonClick(GameObject sender) {
		switch(sender.name) {
		case "btSettings":
			ss.showSettings();
			break;
		case "btSave":
			// The save conditions are checked again here, and a MoodController also blocks saving.
			// The menu closes whether or not the save screen opened.
			if(!(MCP.cp.inBattle || MCP.cp.partyIsDead() || MCP.mInst.currentControl is MoodController)) {
                SaveLoadControl.showSave();
			}
			OnClosePausemenu();
			break;
		case "btLoad":
            SaveLoadControl.showLoad(true);
			OnClosePausemenu();
			break;
		case "btExit":
			MCP.ExitGame();
			break;
		}
	}
	
	public void OnClosePausemenu() {
        closeWindow();
	}
}
