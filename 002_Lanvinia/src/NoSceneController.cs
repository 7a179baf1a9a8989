using PRIVIVAN;
using DSA.Library;
using PRIVIVAN.Model;
using HutongGames.PlayMaker;
using Jurassic;
using KGF;
using UnityEngine;

/// <summary>
/// NoSceneController is an InsideSceneController that does not require a scene.
/// </summary>
public abstract class NoSceneController : InsideSceneController
{
	public override bool needsSubscene
	{
		get { return false; }
	}

	/// <summary>
	/// Leaving has no exit steps of its own and finishes at once.
	/// </summary>
	public override void Leave()
	{
		this.LeaveNow();
	}

	public override void LeaveNow()
	{
		this.leaveFinalize ();
	}

	public override void Open(GameObject scene)
	{
		// Locks map movement while this control is open.
		MCP.lockMovementScene = true;
		MusicControl.PlayAmbient("tavern", false);
		this.enterPrepare ();
	}
}
