using UnityEngine;
using Xunit;

/// The game started as examples/GameHost starts it, with the dialog window that talk shows its texts and choices in; the tests after the first go on in it.
public static class TestGame {
	public static T Add<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	public static void Start() {
		if (MCP.mInst == null || !GameHost.Started) {
			GameHost.Build();
			Assert.True(GameHost.Run(3000));
		}
		// The rules' tests between stand in for the host themselves: the game's party, and MCP's view of it and of the time, come back.
		MCP.cp = TimeController.cp;
		MCPIF.getCurrentParty = () => MCP.cp;
		MCPIF.getCurrentTime = () => MCP.currentTime;
		MCPIF.getCurrentTimeL = () => MCP.currentTimeL;
		// Each test begins with no window open.
		WindowManager.ForceCloseAllWindows();
		if (Dialog._i)
			return;
		Dialog d = Add<Dialog>("Dialog");
		Transform t = d.transform;
		d.window = Add<UIPanel>("Window", t);
		d._text = Add<UILabel>("Text", t);
		d._headline = Add<UILabel>("Headline", t);
		d._image = Add<UITexture>("Image", t);
		d._imagebg = Add<UITexture>("ImageBg", t);
		d.pnlMain = Add<UISprite>("Main", t);
		d.pnlaMain = Add<UIAnchor>("Anchor", t);
		d.btChoice = new UICraftyImageButton[7];
		d.btChoiceText = new UILabel[7];
		for (int i = 0; i < 7; i++) {
			d.btChoice[i] = Add<UICraftyImageButton>("choice" + (i + 1), t);
			d.btChoice[i].target = Add<UISprite>("Background", d.btChoice[i].transform);
			d.btChoiceText[i] = Add<UILabel>("Caption", d.btChoice[i].transform);
		}
		Dialog._i = d;
	}
}
