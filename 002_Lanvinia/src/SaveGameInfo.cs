/*
 * Fills a save-game detail panel from a SaveLoadControl.Game. setGame shows the panel, keeps the
 * game in g and writes its name, its save date and time in the LanveLio culture's short patterns,
 * its members, its localized location and its in-game date. hideGame only hides the panel.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class SaveGameInfo : MonoBehaviour
{
	public GameObject all;
	public UILabel sgName;
	public UILabel sgTime;
	public UILabel members;
	public UILabel location;
	public UILabel igTime;

	public SaveLoadControl.Game g;

	public void hideGame()
	{
		NGUITools.SetActive (all, false);
	}

	public void setGame(SaveLoadControl.Game newg)
	{
		NGUITools.SetActive (all, true);

		g = newg;

		sgName.text = g.name;
		sgTime.text = string.Concat(
			g.dt.ToString(LanveLio.cultureinfo.DateTimeFormat.ShortDatePattern),
			" - ",
			g.dt.ToString(LanveLio.cultureinfo.DateTimeFormat.ShortTimePattern));

		members.text = g.membernames.JoinToString (", ");

		// The location key gets the _0 suffix before lookup, for example dab12 becomes dab12_0,
		// which is cut below to d12_0.
		string locastring = g.location + "_0";

		// destination hack: destination ids keep the leading d and drop the next two characters
		if (locastring.Substring (0, 1) == "d")
			locastring = "d" + locastring.Substring(3);

		location.text = LanveLio.Loca (locastring);

		DSATime dest = new DSATime (g.igtime);

		igTime.text = dest.date + " " + dest.time;
	}
}
