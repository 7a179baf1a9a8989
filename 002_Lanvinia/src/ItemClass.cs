/// <summary>
/// Display class of a weapon or shield (an item's dispclass), choosing the model shown in hand.
/// </summary>
public enum ItemClass {
	hiebwaffen,
	stichwaffen,
	schwerter,
	aexte,
	speere,
	zweihaender,
	schusswaffen,
	wurfwaffen,
	zauberstaebe,
	schilde
}
