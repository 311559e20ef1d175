using System.IO;
using System.Xml;

// Opens the game's XML data files (through TitleContainer) as XmlReaders.
public static class XmlFileUtils
{
	// A strict reader checks the characters and that the whole document is well formed.
	public static XmlReaderSettings GetXmlReaderSettings(bool _strict)
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.IgnoreComments = true;
		settings.IgnoreWhitespace = true;
		settings.IgnoreProcessingInstructions = true;
		settings.CloseInput = true;
		settings.CheckCharacters = _strict;
		settings.ConformanceLevel = _strict ? ConformanceLevel.Document : ConformanceLevel.Auto;
		return settings;
	}

	// Returns null when the file is missing.
	public static XmlReader OpenFileAsXmlReader(string _path, bool _validate)
	{
		Stream stream = TitleContainer.OpenStream(_path);
		if (stream == null)
			return null;
		return XmlReader.Create(stream, GetXmlReaderSettings(_validate));
	}
}
