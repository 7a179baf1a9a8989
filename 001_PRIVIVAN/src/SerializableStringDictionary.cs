/// <summary>
/// A SerializableDictionary keyed by name.
/// </summary>
public class SerializableStringDictionary<T> : SerializableDictionary<string, T>
{
}
