/*
 * Base for character screen tabs: its setChara and setLevelupMode store the new state, then redraw
 * through the page's updatePC.
 */
using UnityEngine;
using PRIVIVAN.Model;

public abstract class CharScreenPage : MonoBehaviour
{
	protected PlayerCharacter pc;
	protected bool levelupMode = false;
	
	public bool isCurrent = false;

	public abstract void updatePC ();

	public virtual void setChara (PlayerCharacter playerchara)
	{
		pc = playerchara;
		updatePC ();
	}

	public virtual void setLevelupMode (bool on)
	{
		levelupMode = on;
		updatePC ();
	}
}
