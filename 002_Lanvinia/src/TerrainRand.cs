/*
 * Noise returns a smoothly drifting value near -1 to 1 by walking Perlin noise diagonally from a
 * random start, while TerrainRand only stores inspector settings.
 */
using UnityEngine;

class Noise
{
	private Vector2 seed;
	private float speed;
	public Noise(float speed)
	{
		seed = new Vector2(Random.value, Random.value);
		this.speed = speed;
	}
	
	public float Update()
	{
		seed += Vector2.one * speed * Time.deltaTime;
		return Mathf.PerlinNoise(seed.x, seed.y) * 2 - 1;
	}
}

[ExecuteInEditMode]
public class TerrainRand : MonoBehaviour {

	public GameObject prefab;
	public float randomRotationX;
	public float randomRotationY;
	public float randomRotationZ;
	public int count = 1000;
}
