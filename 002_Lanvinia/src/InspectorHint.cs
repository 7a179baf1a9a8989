using System;

/// <summary>
/// A hint on a field for the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InspectorHint : Attribute {
	public string hint;

	public InspectorHint(string hint) {
		this.hint = hint;
	}
}
