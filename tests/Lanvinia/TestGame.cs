using System;
using System.Collections.Generic;
using System.Reflection;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

/// The game started as examples/GameHost starts it (the tests after the first go on in it), and the parts that a scene gives a screen.
public static class TestGame {
	public static T Add<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	/// A screen's part as its scene gives it, a child of the screen.
	public static T Add<T>(Component under) where T : Component { return NGUITools.AddChild(under.gameObject).AddComponent<T>(); }

	/// Every unset public field that holds an object, a component or a page declared in the screen gets a new child object of its kind
	/// (a slider sits on its UISlider), under the screen's own object unless told otherwise; an unset array is empty, as Unity's serializer leaves it.
	public static T Fill<T>(T screen, Transform under = null) {
		under = under ?? ((Component)(object)screen).transform;
		foreach (FieldInfo f in screen.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type t = f.FieldType;
			bool part = typeof(Component).IsAssignableFrom(t), page = t.DeclaringType == screen.GetType();
			if (f.GetValue(screen) != null || !(part || page || t == typeof(GameObject) || t.IsArray)) continue;
			if (t.IsArray) {
				f.SetValue(screen, Array.CreateInstance(t.GetElementType(), 0));
				continue;
			}
			GameObject go = new GameObject(f.Name);
			go.transform.parent = under;
			if (t == typeof(CraftySlider)) go.AddComponent<UISlider>();
			f.SetValue(screen, part ? go.AddComponent(t) : page ? Fill(Activator.CreateInstance(t), go.transform) : (object)go);
		}
		return screen;
	}

	// Thorwal as its level brings it, with its weather, made current (the host's may have been swapped by the tests before).
	public static TownView Thorwal(Transform under = null) {
		TownView town = Add<TownView>("thorwal", under);
		town.intname = "thorwal";
		town.usws = Add<UniStormWeatherSystem>("Weather", town.transform);
		town.cp = MCP.cp;
		town.partiesInRange = new List<string>();
		town.initState(new TownState());
		Engine.Frame();
		town.readTraders();
		MCP.mInst.currentLocation = town;
		return town;
	}

	/// The hero of the shipped starting game, read anew from its file, not yet set up (doLoad).
	public static PlayerCharacter StartingHero() {
		return new SaveLoadControl.Game("game", GlobalSettings.GetDataPath(ContentType.Core) + "game.dsa1save", DateTime.Now).loadGame().ap.character[0];
	}

	public static void Start() {
		if (MCP.mInst == null || !GameHost.Started) {
			GameHost.Start();
			Assert.True(GameHost.Run(3000));
		}
		// The rules' tests between stand in for the host themselves: the game's party, and MCP's view of it and of the time, come back.
		MCP.cp = TimeController.cp;
		MCPIF.getCurrentParty = () => MCP.cp;
		MCPIF.getCurrentTime = () => MCP.currentTime;
		MCPIF.getCurrentTimeL = () => MCP.currentTimeL;
		// Each test begins with no window open.
		WindowManager.ForceCloseAllWindows();
	}
}
