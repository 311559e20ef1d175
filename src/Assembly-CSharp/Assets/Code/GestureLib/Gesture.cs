using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Xml;
using System.Globalization;


namespace GestureLib
{
/// <summary>
/// A Gesture is a complex collective input action consisting of one or more
/// Shape instances, each of which describes a taps or drag instance for which
/// the user must satisfy certain criteria to perform correctly
/// </summary>
public class Gesture
{
	public class ShapeCollection : List<Shape>
	{
	}
	
	public class Shape
	{
		public class Builder
		{
			/// <summary>
			/// Builder takes raw touch points one at a time and builds, as it goes, a simplified
			/// polyline that keeps only the points where the stroke turns.
			/// </summary>
			const int c_typicalGestureSize = 128;
			const float c_angleTolerance = 20.0f;   // In degrees
			const float c_minEdgeLength = 10.0f;	// In pixels
			const float c_minInitialEdgeLength = 40.0f; // In pixels
			
			public Vector2 UnfilteredPosition;
			private GesturePointCollection m_points = null;
			private GesturePointCollection m_simplifiedPoints = null;
			
			private int m_lastSourceEdgeEndIdx;
			private int m_nextSourceEdgeEndIdx;
			
			public GesturePointCollection SimplifiedPoints { get { return m_simplifiedPoints; } }
			public GesturePointCollection SourcePoints { get { return m_points; } }
			
			/// <summary>
			/// Cosine of the 20 degree tolerance, about 0.94. Two unit edges whose dot product is
			/// below this turn by more than 20 degrees.
			/// </summary>
			private static readonly float c_minEdgeAngleCos = (float)Math.Cos(c_angleTolerance * Mathf.Deg2Rad);
			
			
			
			public Builder()
			{
				m_points = new GesturePointCollection( c_typicalGestureSize );
				m_simplifiedPoints = new GesturePointCollection( c_typicalGestureSize / 2 );
				
				m_lastSourceEdgeEndIdx = -1;
				m_nextSourceEdgeEndIdx = -1;
				m_lastSourceEdgeEndIdx = -1;
				m_nextSourceEdgeEndIdx = -1;
			}



			/// <summary>
			/// This throws if AddPoint was never called.
			/// </summary>
			public Vector2 StartPosition	{ get { return m_points[ 0 ]; } }
			public Vector2 EndPosition		{ get { return m_points[ m_points.Count - 1 ]; } }


			/// <summary>
			/// Each call continues the scan from where the last call stopped, so earlier source
			/// points are not scanned again. Both indices only move forward.
			/// </summary>
			public void AddPoint( Vector2 _touchPos )
			{
				// _touchPos must be passed in the same coordinate space as the Gesture and its Shapes:
				//	Pad-local coordinates, normalized to [0.0,1.0], y-down
				
				m_points.Add( _touchPos );
				
				if ( m_simplifiedPoints.Count == 0 )
				{
					m_simplifiedPoints.Add( _touchPos );
					// The first point becomes the first simplified vertex. Scanning starts at
					// source indices 1 and 2, which later calls will add.
					m_lastSourceEdgeEndIdx = 1;
					m_nextSourceEdgeEndIdx = 2;
					return;
				}
				
				int sourcePointsCount = m_points.Count;
				int simpPointsCount = m_simplifiedPoints.Count;
				
				// Minimum distance between source points along an edge of the simplified shape.
				// We need this to be higher at the start of a stroke.
				float edgeMinLengthSq = (simpPointsCount == 1) ? (c_minInitialEdgeLength * c_minInitialEdgeLength) : (c_minEdgeLength * c_minEdgeLength);
				
				// Closing vertex of the simplified shape
				Vector2 simpVertA = m_simplifiedPoints[ simpPointsCount - 1 ];
				
				// Mid vertex of the simplified shape
				// Only need to test edges avove our minimum length - so we move the last relevant source point up the edge.
				while ( m_lastSourceEdgeEndIdx < sourcePointsCount &&
						(m_points[ m_lastSourceEdgeEndIdx ] - simpVertA).sqrMagnitude < edgeMinLengthSq )
				{
					++m_lastSourceEdgeEndIdx;
				}

				if ( m_lastSourceEdgeEndIdx < sourcePointsCount )
				{
					// This keeps vertex C strictly after vertex B, even when the loop above has
					// moved B past the old C.
					m_nextSourceEdgeEndIdx = Math.Max( m_nextSourceEdgeEndIdx, m_lastSourceEdgeEndIdx + 1 );
					
					// The loop ends because each pass either advances the index to the end in the
					// inner loop or moves both indices forward below.
					while( m_nextSourceEdgeEndIdx < sourcePointsCount )
					{
						Vector2 vertB = m_points[ m_lastSourceEdgeEndIdx ];
						
						// Opening vertex of the simplified shape
						// Find the first source point along an edge that is above our minimum length.
						while ( m_nextSourceEdgeEndIdx < sourcePointsCount &&
								(m_points[ m_nextSourceEdgeEndIdx ] - vertB).sqrMagnitude < (c_minEdgeLength * c_minEdgeLength) )
						{
							++m_nextSourceEdgeEndIdx;
						}

						if ( m_nextSourceEdgeEndIdx < sourcePointsCount )
						{
							// Opening vertex of the simplified shape
							Vector2 vertC = m_points[ m_nextSourceEdgeEndIdx ];
							
							// If the angle between simpVertA and vertB is greater than our threshold,
							// add vertB to our simplified shape and continue.
							Vector2 edgeAB = (vertB - simpVertA).normalized;
							Vector2 edgeBC = (vertC - vertB).normalized;
							
							float angle = Vector2.Dot( edgeAB, edgeBC );
							// When the turn exceeds the tolerance, B becomes a simplified vertex.
							// The next index minus one, plus the increment below, makes C the new
							// B.
							if ( angle < c_minEdgeAngleCos )
							{
								m_simplifiedPoints.Add( vertB );
								m_lastSourceEdgeEndIdx = m_nextSourceEdgeEndIdx - 1;
								
								simpPointsCount = m_simplifiedPoints.Count;
								simpVertA = m_simplifiedPoints[ simpPointsCount - 1 ];
							}
							// Without a turn, B and C each slide forward by one source point.
							++m_lastSourceEdgeEndIdx;
							++m_nextSourceEdgeEndIdx;
						}
					}
				}
			}

			
			/// <summary>
			/// The index range is inclusive. The result is null when fewer than three points remain
			/// or preprocessing fails. The Builder is left as it was before the call.
			/// </summary>
			public Shape CreateShape( int _simplifiedStartIdx,
			                          int _simplifiedEndIdx,
			                          bool _generateSimplifiedPoints,
			                          bool _generateEqualisedPoints )
			{
				// - Add first and/or last simplified points if required,
				// - Generate a Shape from m_simplifiedPoints over the specified index range
				
				Shape shape = null;
				// Inclusive count: indices 0 to 4 give 5 points.
				int numPoints = _simplifiedEndIdx - _simplifiedStartIdx + 1;
				bool addedFinalPoint = false;
				
				// Only a range that ends at the last simplified vertex can be extended by the
				// latest source point.
				if ( numPoints > 0 && _simplifiedEndIdx == m_simplifiedPoints.Count - 1 )
				{
					// The final simplified point was not added during AddPoint() - was not distant enough from the next-last simplified point,
					// or this is a press action with no movement at all.
					// To prevent loss of information in such cases, add the final source point if it's moved distance threshold from the last simplified point.
					float minEdgeLength = (numPoints > 1) ? (c_minEdgeLength*c_minEdgeLength) : (c_minInitialEdgeLength*c_minInitialEdgeLength);
					if ( (m_simplifiedPoints[ _simplifiedEndIdx ] - m_points[ m_points.Count - 1 ]).sqrMagnitude > minEdgeLength )
					{
						addedFinalPoint = true;
						m_simplifiedPoints.Add( m_points[ m_points.Count - 1 ] );
						++numPoints;
						++_simplifiedEndIdx;
					}
				}
				
				// Fewer than three points never make a Shape, so a press without enough movement
				// gives null.
				if ( numPoints > 2 )
				{
					GesturePointCollection equalisedSimplifiedPoints = null;
					GesturePointCollection points = GestureClassifier.PreprocessPoints( m_simplifiedPoints, _simplifiedStartIdx, _simplifiedEndIdx, _generateEqualisedPoints, out equalisedSimplifiedPoints);

					if ( points != null )
					{
						shape = new Shape();
						shape.m_points = points;
						// All source points are copied, not just the requested range. The
						// simplified copy is taken while the temporary final point is still
						// appended.
						shape.m_sourcePoints = new GesturePointCollection( m_points );
						if ( _generateSimplifiedPoints )
							shape.m_simplifiedPoints = new GesturePointCollection( m_simplifiedPoints );
						if ( _generateEqualisedPoints )
							shape.m_equalisedPoints = new GesturePointCollection( equalisedSimplifiedPoints );
					}
				}
				
				if ( addedFinalPoint )
				{
					// Remove the final point we added to m_simplifiedPoints so that
					// this Builder instance is in the same state as before we were called.
					m_simplifiedPoints.RemoveAt( m_simplifiedPoints.Count - 1 );
				}
				
				return shape;
			}



			public Shape CreateShape( bool _generateSimplifiedPoints,
			                          bool _generateEqualisedPoints )
			{
				// With no simplified points the end index is -1, so numPoints is 0 and the result
				// is null.
				return CreateShape( 0, m_simplifiedPoints.Count - 1, _generateSimplifiedPoints, _generateEqualisedPoints );
			}

			public GesturePointCollection Points { get { return m_points; } }
		};
		
		// Parsing utilities
		const string c_xml_elementName_point = "Point";
		const string c_xml_attrName_point_x = "x";
		const string c_xml_attrName_point_y = "y";



		GesturePointCollection m_points;
		GesturePointCollection m_sourcePoints;
		/// <summary>
		/// These two stay null unless CreateShape was asked to generate them.
		/// </summary>
		GesturePointCollection m_simplifiedPoints;
		GesturePointCollection m_equalisedPoints;
		
		public Shape()
		{
			m_points = new GesturePointCollection();
			m_sourcePoints = new GesturePointCollection();
		}

		public GesturePointCollection Points { get { return m_points; } }
		public GesturePointCollection SimplifiedPoints  { get { return m_simplifiedPoints; } }			
		public GesturePointCollection SourcePoints  { get { return m_sourcePoints; } }
		
		public void DrawDebug( IGestureDebugRenderer _renderer )
		{
			// Highest-detail version first (which has the fewest vertices), and then
			// the simplified, to show how this has altered the original drag.
			_renderer.DrawPointCollection( m_sourcePoints, GestureDebugColour.Magenta, GestureDebugColour.Blue );
			
			if ( m_simplifiedPoints != null )
				_renderer.DrawPointCollection( m_simplifiedPoints, GestureDebugColour.Black, GestureDebugColour.Red );
		}
		
		/// <summary>
		/// Only source points are written. CreateFromXml rebuilds the simplified and processed
		/// points by feeding them through a Builder again.
		/// </summary>
		public void WriteXml( XmlWriter _writer )
		{
			// Write data to XmlWriter in a format readable by ReadXml().
			foreach ( Vector2 point in m_sourcePoints )
			{
				_writer.WriteStartElement( Gesture.Shape.c_xml_elementName_point );
				// ToString uses the current culture's decimal separator. ParseFloat accepts either
				// that or the invariant one.
				_writer.WriteAttributeString( Gesture.Shape.c_xml_attrName_point_x, point.x.ToString() );
				_writer.WriteAttributeString( Gesture.Shape.c_xml_attrName_point_y, point.y.ToString() );
				_writer.WriteEndElement();
			}
		}

		
		/// <summary>
		/// The reader must be on a Shape element. The result is null if it has no Point children or
		/// the points give no Shape.
		/// </summary>
		public static Shape CreateFromXml( XmlReader _reader, bool _generateDebugData )
		{
			// Deserialize from XmlWriter written by WriteXml().
			Shape newShape = null;
			
			{
				if ( _reader.ReadToDescendant(c_xml_elementName_point) )
				{
					Builder shapeBuilder = new Builder();
					
					do
					{
						// A Point with no attributes adds nothing.
						if ( _reader.MoveToFirstAttribute() )
						{
							float x = float.MaxValue;
							float y = float.MinValue;
							
							do {
								switch ( _reader.Name )
								{
									case c_xml_attrName_point_x:
										ParseFloat( _reader.Value, out x );
										break;
										
									case c_xml_attrName_point_y:
										ParseFloat( _reader.Value, out y );
										break;
								}
							}
							while ( _reader.MoveToNextAttribute() );
							
							shapeBuilder.AddPoint( new Vector2(x,y) );
							// This returns from the attributes to the Point element, so
							// ReadToNextSibling searches among the elements.
							_reader.MoveToElement();
						}
					}
					while( _reader.ReadToNextSibling(c_xml_elementName_point) );
					
					newShape = shapeBuilder.CreateShape( _generateDebugData, _generateDebugData );
				}
			}
			
			return newShape;
		}

	}	// class Shape
	
	
	
	


	// Parsing utilities
	public const string c_xml_elementName_gesture = "Gesture";
	public const string c_xml_attrName_gesture_name = "name";
	public const string c_xml_attrName_gesture_type = "type";
	public const string c_xml_attrName_gesture_minHoldInSeconds = "minHoldInSeconds";
	public const string c_xml_elementName_shape = "Shape";

	// A number written with either decimal separator: the invariant one, else the device's own
	static void ParseFloat( string _value, out float _result )
	{
		// If neither parse succeeds, TryParse leaves the result at 0.
		if ( !float.TryParse( _value, NumberStyles.Float, CultureInfo.InvariantCulture, out _result ) )
			float.TryParse( _value, out _result );
	}


	string m_name;
	ShapeCollection m_shapes;
	float m_minHoldTime;

	public Gesture( string _name, float _minHoldTime )
	{
		m_name = _name;
		m_shapes = new ShapeCollection();
		m_minHoldTime = _minHoldTime;
	}

	public Gesture( ) : this( string.Empty, 0 )
	{
	}



	public void AddShape( Shape _shape )
	{
		m_shapes.Add( _shape );
	}
	
	public void DeleteShape( Shape _shape )
	{
		bool found = m_shapes.Remove( _shape );
	}
	
	
	
	public void DrawDebug( IGestureDebugRenderer _renderer )
	{
		foreach( Shape shape in m_shapes )
		{
			shape.DrawDebug( _renderer );
		}
	}


	public ShapeCollection Shapes
	{
		get { return m_shapes; }
	}


	public string Name
	{
		get { return m_name; }
	}
	
	public float MinHoldTime
	{
		get { return m_minHoldTime; }
	}
	
	public void OutputToDebugConsole()
	{
		StringBuilder sb = new StringBuilder();
		
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Encoding = Encoding.UTF8; settings.Indent = true; settings.IndentChars = "  "; settings.NewLineChars = "\n"; settings.NewLineHandling = NewLineHandling.Replace;
		
		using ( System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, settings) )
			WriteXml( writer );
		
		string xml = sb.ToString();

		int length = xml.Length;
		int iNextPos = 0;

		while ( iNextPos < length )
		{
			int iEOL = xml.IndexOf('\n',iNextPos);
			iEOL = iEOL >= 0 ? iEOL : length;

			iNextPos = iEOL + 1;
		}
	}
	
	
	
	public void WriteXml( XmlWriter _writer )
	{
		// Write all data into XmlWriter in a format that can be read by ReadXml().
		_writer.WriteStartDocument();	// <?XML version=1.0?> & encoding

		_writer.WriteStartElement( c_xml_elementName_gesture );
		_writer.WriteAttributeString( c_xml_attrName_gesture_name, this.Name );
		_writer.WriteAttributeString( c_xml_attrName_gesture_minHoldInSeconds, m_minHoldTime.ToString() );

		foreach ( Shape shape in m_shapes )
		{
			_writer.WriteStartElement( c_xml_elementName_shape );
			shape.WriteXml( _writer );
			_writer.WriteEndElement();	// Shape
		}

		_writer.WriteEndElement();	// Gesture [and any other unclosed elements]
		_writer.WriteEndDocument();
	}

	/// <summary>
	/// The result is null when the input cannot be read, the root is not a Gesture, or it has no
	/// name attribute. A missing hold time gives 0. Shapes that cannot be built are dropped.
	/// </summary>
	public static Gesture CreateFromXml( XmlReader _reader, bool _generateDebugData )
	{
		bool readNode = false;
		
		// Read name and minimum hold time, then deserialize shape information into a new instance.
		try
		{
			readNode = _reader.MoveToContent() == XmlNodeType.Element;
		}
		catch ( Exception )
		{
			return null;
		}
			
		Gesture newGesture = null;
		
		// The root name is matched ignoring case.
		if ( readNode && _reader.Name.Equals(c_xml_elementName_gesture,System.StringComparison.CurrentCultureIgnoreCase) )
		{
			string name = null;
			float minHoldTime = 0.0f;
			
			for ( bool firstAttr = _reader.MoveToFirstAttribute(); firstAttr; firstAttr = _reader.MoveToNextAttribute() )
			{
				// Need to do a switch here, must loop through all attributes
				// cannot just break on name, because there are additional attrs
				// that need to be read in.
				switch ( _reader.Name )
				{
				case c_xml_attrName_gesture_name:
					name = _reader.Value;
					break;
					
				case c_xml_attrName_gesture_minHoldInSeconds:
					ParseFloat( _reader.Value, out minHoldTime );
					break;
				}
			}
			
			if ( name != null )
			{
				newGesture = new Gesture( name, minHoldTime );
				// This returns to the Gesture element from its attributes so its Shape children
				// can be searched.
				_reader.MoveToElement();

				if ( _reader.ReadToDescendant(c_xml_elementName_shape) )
				{
					do
					{
						Shape newShape = Shape.CreateFromXml( _reader, _generateDebugData );
						if ( newShape != null )
							newGesture.AddShape( newShape );
					}
					while ( _reader.ReadToNextSibling(GestureLib.Gesture.c_xml_elementName_shape) );
				}
			}
		}
		
		return newGesture;
	}
	
	public static Gesture Create( string _path, bool _validateXML, bool _generateDebugData )
	{
		// Wrap openned file in an XmlReader and then pass it to CreateFromXml()
		using (XmlReader reader = XmlFileUtils.OpenFileAsXmlReader( _path, _validateXML ))
		{
			// A file that cannot be opened yields null.
			if (reader == null) return null;
			return CreateFromXml(reader, _generateDebugData);
		}
	}

}	// class Gesture
	
	
}	// namespace GestureLib
