/*
 * Holds layer name constants and builds a layer bit mask from names.
 */
using UnityEngine;

public static class LayerDefines
{
	public const string Default 		= "Default";
	
	public const string WeatherSystem	= "WeatherSystem";

	public const string Terrain 		= "Terrain";
	public const string Rocks 			= "Rocks";
	public const string TownHouse 		= "TownHouse";
	public const string PropsBig 		= "PropsBig";
	
	public static int createLayerMask (params string[] layers)
	{
		int mask = 0;
		if (layers != null) {
			foreach (string s in layers) {
				// The & 0x1F keeps the shift within 0 to 31; a name that resolves to -1 becomes
				// bit 31.
				mask |= 1 << (LayerMask.NameToLayer (s) & 0x1F);
			}
		}
		return mask;
	}
}
