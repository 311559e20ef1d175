using System;
using System.Collections.Generic;
using System.Xml;

namespace GestureLib
{
/// <summary>
/// A set of Gesture objects.
/// Load an entire set at once using CreateFromXml().
/// </summary>
public class GestureSet
{
	public void RemoveGesture(Gesture _gesture)
	{
		bool removed = Gestures.Remove(_gesture);
	}


	// Parsing utilities
	const string c_xml_elementName_gesture = "Gesture";
	const string c_filePathPrefix = "";

	public GestureSet()
	{
		Gestures = new List<Gesture>();
	}
	
	

	/// <summary>
	///  Read the contents of an XmlReader into a new instance of this class.
	/// </summary>
	public static GestureSet CreateFromXml( XmlReader _reader, bool _validateXml, bool _generateDebugData )
	{
		_reader.ReadToDescendant(c_xml_elementName_gesture);
		
		GestureSet gestureSet = new GestureSet();
		
		while ( _reader.MoveToContent() == XmlNodeType.Element )
		{
			// Unlike the root check in Gesture.CreateFromXml, this match is case-sensitive.
			if ( !_reader.LocalName.Equals(c_xml_elementName_gesture) )
				break;
			
			// This also moves the reader past the element, so the loop moves forward.
			string path = c_filePathPrefix + _reader.ReadElementContentAsString();

			Gesture newGesture = Gesture.Create( path, _validateXml, _generateDebugData );
			if ( newGesture != null )
				gestureSet.AddGesture( newGesture );
		}
		return gestureSet;
	}


	public void AddGesture( Gesture _gesture )
	{
		Gestures.Add( _gesture );
	}



	/// <summary>
	/// Names match ignoring case. The first match wins, and the result is null if none match.
	/// </summary>
	public Gesture GetGesture( string _name )
	{
		foreach ( Gesture gesture in Gestures )
		{
			if ( string.Equals(gesture.Name,_name,System.StringComparison.CurrentCultureIgnoreCase) )
				return gesture;
		}
		return null;
	}
	
	

	public void DrawDebug( IGestureDebugRenderer _renderer )
	{
		foreach( Gesture gesture in Gestures )
		{
			gesture.DrawDebug( _renderer );
		}
	}


	
	public List< Gesture > Gestures { get; private set; }

}	// class GestureSet
	
	
}	// namespace GestureLib
