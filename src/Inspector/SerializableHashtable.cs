using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BrileDor.Inspector
{
	/// <summary>
	/// Collections that don't shift into the normal serialization norms need to have a
	/// sepcial serializable derived class, this one handles hashtables.
	/// </summary>
	
	// .NET collections, Hashtable, ArrayList and so on, normally will not be serialized
	// outside of local access. So this class represent a serializable Collection class.
	// To serializable a Hashtable for example, we can simply declare
	// SerializableHashtable instead of Hashtable.
	[Serializable]
	public sealed class SerializableHashtable : Hashtable, IXmlSerializable
	{
		#region Constructors
			public SerializableHashtable(){}

			/// <summary>
			/// This constructor is needed for binary deserialization of the Hashtable base.
			/// </summary>
			internal SerializableHashtable( SerializationInfo info, StreamingContext context ) : base( info, context ){}
		#endregion
		#region IXmlSerializable Members
			System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() {return null;}

			/// <summary>
			/// Keys and values are written with ToString, so on reading they come back as strings,
			/// whatever their original types; null values come back as empty strings.
			/// </summary>
			public void WriteXml(XmlWriter writer)
			{
				writer.WriteStartElement("Hashtable");
				foreach( object key in this.Keys )
				{
					// Cannot serialize null values
					object val = this[key] ?? "";

					writer.WriteStartElement("item");
					writer.WriteElementString("key", key.ToString());
					writer.WriteElementString("value", val.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			/// <summary>
			/// This assumes the reader sits on a wrapping element that holds one Hashtable element.
			/// </summary>
			public void ReadXml(XmlReader reader)
			{
				// read past the wrapping element
				reader.Read();

				// read <Hashtable>; an empty table is a lone <Hashtable /> with no end tag
				reader.MoveToContent();
				bool empty = reader.IsEmptyElement;
				reader.ReadStartElement("Hashtable");
			
				// iterate over our serialized dictionary 'til we 
				// hit an 'end element' node of type 'Hashtable'
				while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
				{
					// read <item>
					reader.ReadStartElement("item");
				
					// read <key>...</key>, and <value>...</value>
					string skey = reader.ReadElementString("key");
					string sval = reader.ReadElementString("value");
				
					// read </item>
					reader.ReadEndElement();

					// call MoveToContent to bypass any whitespace in the xml file
					reader.MoveToContent();
				
					// insert deserialized key/val pair
					this.Add(skey,sval);
				}

				// read </Hashtable>, then the wrapping element's end tag
				if (!empty) reader.ReadEndElement();
				reader.ReadEndElement();
			}
		#endregion
	}

}
