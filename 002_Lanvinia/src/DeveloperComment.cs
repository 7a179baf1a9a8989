using System;

/// <summary>
/// Marks a field whose documentation is meant for the developers.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DeveloperComment : Attribute {
}
