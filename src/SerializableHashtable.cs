using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BrileDor
{
    /// <summary>
    /// A Hashtable that can go through XmlSerializer as a flat list of key/value string pairs.
    /// </summary>
    [Serializable]
    public class SerializableHashtable : System.Collections.Hashtable, IXmlSerializable
    {
        public SerializableHashtable() { }
        protected SerializableHashtable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #region IXmlSerializable Members
        XmlSchema IXmlSerializable.GetSchema()
        {
            return (null);
        }
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("dictionary");
            // Keys and values are written with ToString, so after a round trip every key and value
            // comes back as a string; a null value comes back as an empty string.
            foreach (object key in Keys)
            {
                object value = this[key] ?? "";
                writer.WriteStartElement("item");
                writer.WriteElementString("key", key.ToString());
                writer.WriteElementString("value", value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // This skips the wrapper element that XmlSerializer positions the reader on, before
            // reading the inner "dictionary" element.
            reader.Read();
            // A self-closing (empty) "dictionary" element has no end element of its own.
            bool isEmpty = reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.IsEmptyElement;
            reader.ReadStartElement("dictionary");
            // The loop assumes each item is immediately followed by another item or by the end of
            // the dictionary. An empty dictionary element written as self-closing has no end
            // element to stop on.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                string k = reader.ReadElementString("key");
                string v = reader.ReadElementString("value");
                reader.ReadEndElement();
                reader.MoveToContent();
                // Add throws on a duplicate key, so a document with repeated keys fails to load.
                Add(k, v);
            }
            reader.ReadEndElement();
            // The wrapper element's end; for an empty dictionary the line above has read it.
            if (!isEmpty) reader.ReadEndElement();
        }
        #endregion
    }
}
