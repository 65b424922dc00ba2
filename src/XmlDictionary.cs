using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

// A dictionary that XmlSerializer can write and read back, as the saves need:
// <item><key>KEY</key><value>VALUE</value></item> for each pair, where KEY and VALUE are written by XmlSerializer
// (a KeyValuePair, which XmlSerializer cannot write, as <Pair><Key>..</Key><Value>..</Value></Pair>).
public class XmlDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
	private static readonly XmlSerializerNamespaces NoNamespaces = CreateNoNamespaces();

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void WriteXml(XmlWriter writer)
	{
		foreach (var pair in this)
		{
			writer.WriteStartElement("item");
			WriteElement(writer, "key", typeof(TKey), pair.Key);
			WriteElement(writer, "value", typeof(TValue), pair.Value);
			writer.WriteEndElement();
		}
	}

	public void ReadXml(XmlReader reader)
	{
		Clear();
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (empty)
			return;

		while (reader.MoveToContent() == XmlNodeType.Element)
		{
			reader.ReadStartElement("item");
			var key = (TKey) ReadElement(reader, "key", typeof(TKey));
			var value = (TValue) ReadElement(reader, "value", typeof(TValue));
			reader.ReadEndElement();
			this[key] = value;
		}
		reader.ReadEndElement();
	}

	private static void WriteElement(XmlWriter writer, string name, Type type, object value)
	{
		writer.WriteStartElement(name);
		if (IsKeyValuePair(type))
		{
			var args = type.GetGenericArguments();
			writer.WriteStartElement("Pair");
			WriteElement(writer, "Key", args[0], type.GetProperty("Key").GetValue(value, null));
			WriteElement(writer, "Value", args[1], type.GetProperty("Value").GetValue(value, null));
			writer.WriteEndElement();
		}
		else
		{
			new XmlSerializer(type).Serialize(writer, value, NoNamespaces);
		}
		writer.WriteEndElement();
	}

	private static object ReadElement(XmlReader reader, string name, Type type)
	{
		object result;
		reader.ReadStartElement(name);
		if (IsKeyValuePair(type))
		{
			var args = type.GetGenericArguments();
			reader.ReadStartElement("Pair");
			object key = ReadElement(reader, "Key", args[0]);
			object value = ReadElement(reader, "Value", args[1]);
			reader.ReadEndElement();
			result = Activator.CreateInstance(type, key, value);
		}
		else
		{
			reader.MoveToContent();
			result = new XmlSerializer(type).Deserialize(reader);
		}
		reader.ReadEndElement();
		return result;
	}

	private static bool IsKeyValuePair(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
	}

	private static XmlSerializerNamespaces CreateNoNamespaces()
	{
		var namespaces = new XmlSerializerNamespaces();
		namespaces.Add(string.Empty, string.Empty);
		return namespaces;
	}
}
