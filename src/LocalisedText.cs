using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

// The game's string tables: Resources/Text/<language code>.xml, each a list of
// <String id="...">text</String>. One language is loaded at a time, over English.
public static class LocalisedText
{
	private const string c_defaultLanguage = "en";

	private static Dictionary<string, string> s_strings;

	public static string LoadedLanguage { get; private set; }

	public static void Init()
	{
		if (s_strings == null)
		{
			string language = GetNaturalLanguage();
			SafeLoadLanguage(language != null ? language : c_defaultLanguage);
		}
	}

	// The device's display language when the game has its strings, else null.
	public static string GetNaturalLanguage()
	{
		string language = DeviceSettings.DisplayLanguage;
		if (language != null && Resources.Load(TablePath(language)) != null)
		{
			return language;
		}
		return null;
	}

	// Loads the language's strings over the English ones, so that an entry the language lacks reads
	// in English; a language the game does not have loads English alone.
	public static void SafeLoadLanguage(string _langCode)
	{
		s_strings = new Dictionary<string, string>();
		ReadTable(c_defaultLanguage);
		if (_langCode != c_defaultLanguage && !ReadTable(_langCode))
		{
			Dbg.Log("No strings for language '" + _langCode + "', using " + c_defaultLanguage);
			_langCode = c_defaultLanguage;
		}
		LoadedLanguage = _langCode;
	}

	private static bool ReadTable(string _langCode)
	{
		TextAsset table = Resources.Load(TablePath(_langCode)) as TextAsset;
		if (table == null)
		{
			return false;
		}

		using (XmlReader reader = XmlReader.Create(new MemoryStream(table.bytes)))
		{
			while (reader.IsStartElement("String") || reader.ReadToFollowing("String"))
			{
				string id = reader["id"];
				s_strings[id] = reader.ReadElementContentAsString();
			}
		}
		return true;
	}

	// The text for the id; false, with the id itself as the text, when the table has no entry.
	public static bool Lookup(string _id, out string _text)
	{
		if (s_strings != null && _id != null && s_strings.TryGetValue(_id, out _text))
		{
			return true;
		}
		_text = _id;
		return false;
	}

	private static string TablePath(string _langCode)
	{
		return "Text/" + _langCode;
	}
}
