/// <summary>
/// The battle grid: a board square is TILE_SIZE world units wide.
/// </summary>
public static class TacticalMap {
	public const float TILE_SIZE = 1f;
}
