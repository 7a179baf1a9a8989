using UnityEngine;

public class TerrainSurface
{
	/// <summary>
	/// Maps the world x/z to a splat-map cell and returns one weight per texture layer. With a
	/// terrain at the origin, 1000 wide and a 512 alphamap, x 250 gives cell 128. Needs an active
	/// terrain.
	/// </summary>
	public static float[] GetTextureMix(Vector3 worldPos)
	{
		// Get TerrainData
		Terrain terrain = Terrain.activeTerrain;
		TerrainData terrainData = terrain.terrainData;
		Vector3 terrainPos = terrain.transform.position;
		
		// calculate which splat map cell the worldPos falls within:
		int mapX = (int)(((worldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
		int mapZ = (int)(((worldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);
		
		// sample the splatmap
		float[,,] splatmapData = terrainData.GetAlphamaps(mapX,mapZ,1,1);
		
		// extract the 3D array data to a 1D array
		float[] cellMix = new float[splatmapData.GetUpperBound(2) + 1];
		
		for(int n=0; n<cellMix.Length; n++)
		{
			cellMix[n] = splatmapData[0, 0, n];
		}
		return cellMix;
	}
	
	public static int GetMainTexture(Vector3 worldPos)
	{
		float[] mix = GetTextureMix(worldPos);
		
		float maxMix = 0;
		int maxIndex = 0;
		
		// loop through each mix value and find the maximum
		for(int n=0; n<mix.Length; ++n)
		{
			// Strict comparison keeps the lower index on ties; all-zero weights return 0.
			if(mix[n] > maxMix)
			{
				maxIndex = n;
				maxMix = mix[n];
			}
		}
		return maxIndex;
	}
}
