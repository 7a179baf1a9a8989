/*
 * Extends a generic dictionary with its own XML reading and writing. WriteXml emits one item
 * element per entry, each holding a key element and a value element whose contents come from
 * per-type XmlSerializers. ReadXml walks that same shape back and adds each pair.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

//From http://www.codeproject.com/Articles/29677/Serializable-Generic-Dictionary
[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
{
    #region IXmlSerializable Members
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }
    
    public virtual void ReadXml(System.Xml.XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        // IsEmptyElement must be read before Read() moves past the start tag, because a
        // self-closing element has no entries and no end tag to consume.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // Add throws if the XML repeats a key.
            this.Add(key, value);

            reader.ReadEndElement();
            // MoveToContent skips whitespace so the loop test sees either the next item or the
            // dictionary's closing tag.
            reader.MoveToContent();
        }
        reader.ReadEndElement();
    }

    public virtual void WriteXml(System.Xml.XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (TKey key in this.Keys)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
    #endregion
}
