/*
 * Loads the random dialogs, puts a tavern dialog on entry "1" and checks that answering its single
 * response hands "leave" to the callback.
 */
using Xunit;

public class RandomDialogTests {
	class Run : RandomDialog {
		public Run(string area, ResultCallback cb) : base(area, null, cb) { }
		/// <summary>
		/// Passes the chosen response index to the dialog's own response handling.
		/// </summary>
		public void Answer(int which) { dlgResponse(which); }
	}

	[Fact]
	public void TheLoadedDialogHandsAnAnswerThatNamesNoEntryToTheCallback() {
		MCP.LoadXML<RandomDialogLoader>();
		string result = null;
		Run d = new Run("tavern", a => result = a);
		d.current = d.dlg["1"];
		d.respset = d.current.randomResponses();
		Assert.Single(d.respset);
		Assert.Equal("randlg_bye", d.respset[0].text);
		d.Answer(0);
		Assert.Equal("leave", result);
	}
}
