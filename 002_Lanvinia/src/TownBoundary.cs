/*
 * Asks the party to confirm before the base trigger logic runs on leaving town.
 */
using UnityEngine;

public class TownBoundary : BuildingData {

	public TownBoundary() {}

	protected override void OnTriggerEnter(Collider other)
	{
		if (other.name != "CurrentParty") return;
		Confirmbox.askNormal("text_reallyleavetown", delegate(bool ok)
		{
			if (ok)
			{
				base.OnTriggerEnter(other);
			}
		}, true);
	}
}
