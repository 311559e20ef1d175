using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Utils
{
	// A Dictionary that XmlSerializer can write and read: each entry is an <item> with a <key> and a
	// <value>, each written by the XmlSerializer of its type (values of type object included).
	// A damaged entry is reported through DeserialisationErrorHack, as XmlSerializer hides the error.
	public class SerialisableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		private static XmlSerializer s_keySerializer;
		private static XmlSerializer s_valueSerializer;

		private static XmlSerializer KeySerializer
		{
			get { return s_keySerializer ?? (s_keySerializer = new XmlSerializer(typeof(TKey))); }
		}

		private static XmlSerializer ValueSerializer
		{
			get { return s_valueSerializer ?? (s_valueSerializer = new XmlSerializer(typeof(TValue))); }
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader _reader)
		{
			bool isEmpty = _reader.IsEmptyElement;
			_reader.ReadStartElement();
			if (isEmpty)
				return;

			try
			{
				_reader.MoveToContent();
				while (_reader.NodeType == XmlNodeType.Element)
				{
					_reader.ReadStartElement("item");
					_reader.ReadStartElement("key");
					TKey key = (TKey)KeySerializer.Deserialize(_reader);
					_reader.ReadEndElement();
					_reader.ReadStartElement("value");
					TValue value = (TValue)ValueSerializer.Deserialize(_reader);
					_reader.ReadEndElement();
					_reader.ReadEndElement();
					this[key] = value;
					_reader.MoveToContent();
				}
				_reader.ReadEndElement();
			}
			catch (Exception e)
			{
				Dbg.Log("SerialisableDictionary: " + e.Message);
				DeserialisationErrorHack.SetError();
			}
		}

		public void WriteXml(XmlWriter _writer)
		{
			foreach (KeyValuePair<TKey, TValue> entry in this)
			{
				_writer.WriteStartElement("item");
				_writer.WriteStartElement("key");
				KeySerializer.Serialize(_writer, entry.Key);
				_writer.WriteEndElement();
				_writer.WriteStartElement("value");
				ValueSerializer.Serialize(_writer, entry.Value);
				_writer.WriteEndElement();
				_writer.WriteEndElement();
			}
		}
	}
}
