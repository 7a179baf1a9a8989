/*
 * Reads and writes the dictionary as <item key="…"> elements, each holding the value as written by
 * an XmlSerializer for T. WriteXml writes only the items inside the element its caller opened,
 * while ReadXml also consumes that wrapper's start and end tags.
 */
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// A SerializableDictionary keyed by name, with its own layout: one
/// &lt;item key="…"&gt; per entry, the value's element directly inside.
/// </summary>
public class SerializableStringDictionary<T> : SerializableDictionary<string, T>
{
    public override void ReadXml(XmlReader reader)
    {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(T));

        // The wrapper's emptiness has to be read before Read moves past it, because an empty
        // wrapper has no end tag for the final ReadEndElement.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        while (reader.MoveToContent() != XmlNodeType.EndElement)
        {
            // The key attribute must be taken while the reader is still on the item's start tag,
            // before ReadStartElement moves inside it.
            string key = reader.GetAttribute("key");
            reader.ReadStartElement("item");
            this.Add(key, (T)valueSerializer.Deserialize(reader));
            reader.ReadEndElement();
        }
        reader.ReadEndElement();
    }

    public override void WriteXml(XmlWriter writer)
    {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(T));

        foreach (string key in this.Keys)
        {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("key", key);
            valueSerializer.Serialize(writer, this[key]);
            writer.WriteEndElement();
        }
    }
}
