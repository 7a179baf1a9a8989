/*
 * Checks three pieces of the interface with bare game objects: the window stack that tracks open
 * windows and locks movement while any are open, the message box queue and its close callback, and
 * a popup list that keeps its selected text and index in step and reports each change to a
 * receiver.
 */
using UnityEngine;
using Xunit;

public class WindowTests {
	/// <summary>
	/// Builds a window control with its own panel and nothing else, so it can be shown and closed
	/// without a scene.
	/// </summary>
	static WindowControl NewWindow(string name) {
		WindowControl w = new GameObject(name).AddComponent<WindowControl>();
		w.window = new GameObject(name + "Panel").AddComponent<UIPanel>();
		return w;
	}

	[Fact]
	public void CloseTopmostClosesTheLaterWindowAndForceCloseEmptiesTheStack() {
		// Starts from an empty stack, because windows left open by an earlier test would change
		// the counts and the topmost window checked below.
		WindowManager.ForceCloseAllWindows();
		WindowControl a = NewWindow("a"), b = NewWindow("b");
		a.showWindow();
		b.showWindow();
		Assert.Equal(2, WindowManager.OpenCount);
		Assert.Same(b, WindowManager.TopmostWindow);
		Assert.True(MCP.lockMovement);

		WindowManager.CloseTopmostWindow();
		Assert.False(b.isVisible);
		Assert.True(a.isVisible);
		Assert.Same(a, WindowManager.TopmostWindow);

		b.showWindow();
		// Showing a, which is still open, raises it above b without counting it twice, so the last
		// show call and not the creation order decides the topmost window.
		a.showWindow();
		Assert.Equal(2, WindowManager.OpenCount);
		Assert.Same(a, WindowManager.TopmostWindow);

		WindowManager.ForceCloseAllWindows();
		Assert.Equal(0, WindowManager.OpenCount);
		Assert.Null(WindowManager.TopmostWindow);
		Assert.False(a.isVisible || b.isVisible);
		Assert.False(MCP.lockMovement);
	}

	[Fact]
	public void AMessagesCallbackRunsOnceWhenAMessageQueuedWhileItIsOpenFollows() {
		TestGame.Start();
		int calls = 0;
		Messagebox.show("first", delegate { calls++; });
		Messagebox.enqueueMessage("second");
		// Closing the first message runs its callback and brings up the queued one; closing that
		// one must not run it again.
		GameHost.box.closeMessageBox();
		Assert.Equal("second", GameHost.box.text.text);
		GameHost.box.closeMessageBox();
		Assert.False(GameHost.box.isVisible);
		Assert.Equal(1, calls);
	}
}

public class PopupListTests {
	public class Receiver : MonoBehaviour {
		public int calls;
		public string last;
		void OnSelectionChange(string sel) { calls++; last = sel; }
	}

	[Fact]
	public void SelectionAndIndexFollowEachOtherAndChangesReachTheReceiver() {
		UICraftyPopupList pl = new GameObject("pl").AddComponent<UICraftyPopupList>();
		Receiver r = new GameObject("r").AddComponent<Receiver>();
		pl.eventReceiver = r.gameObject;
		pl.items.AddRange(new[] { "a", "b", "c" });

		pl.selectionIndex = 1;
		Assert.Equal("b", pl.selection);
		pl.selection = "c";
		Assert.Equal(2, pl.selectionIndex);
		// Setting the selection it already has and an index past the end both leave it on "c" and
		// send nothing, so the receiver counts only the two real changes.
		pl.selection = "c";
		pl.selectionIndex = 5;
		Assert.Equal("c", pl.selection);
		Assert.Equal(2, r.calls);
		Assert.Equal("c", r.last);
	}
}
