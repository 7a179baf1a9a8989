/*
 * Pairs a string key with a value of the generic type and supports binary serialization.
 * GetObjectData writes the two entries under the names "Key" and "Value", and the
 * SerializationInfo constructor reads them back under those same names.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PRIVIVAN
{
    /// <summary>
    /// Dummy cass to assist in serialization problems.
    /// From:
    /// http://stackoverflow.com/questions/297817/how-to-serialize-a-dictionarystring-string
    /// </summary>
    /// <typeparam name="Type"></typeparam>
    public class DataItem<Type> : ISerializable
    {
        public string Key;
        public Type Value;

        /// <summary>
        /// Leaves Key empty and Value at the type's default, for example 0 for int or null for a
        /// reference type.
        /// </summary>
        public DataItem()
        {
            Key = "";
            Value = default(Type);
        }

        public DataItem(string k, Type v)
        {
            Key = k;
            Value = v;
        }

        public DataItem(SerializationInfo info, StreamingContext ctxt)
        {
            Key = info.GetString("Key");
            Value = (Type)info.GetValue("Value", typeof(Type));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Key", Key);
            info.AddValue("Value", Value);
        }
    }
}
