/// <summary>
/// How many items of an accessory list show at once.
/// </summary>
public enum AccessoryType {
	none,
	exactSingle,
	singleOrNone,
	twoToNone,
	twoToOne
}
