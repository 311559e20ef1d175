/*
 * A colour palette and a renderer interface that draws a point collection with separate edge and
 * point colours.
 */
namespace GestureLib
{
	public enum GestureDebugColour
	{
		Black,
		Blue,
		Cyan,
		Green,
		Magenta,
		Purple,
		Red,
		White,
		Yellow,
	}
	
	public interface IGestureDebugRenderer
	{
		void DrawPointCollection( GesturePointCollection _pointCollection, GestureDebugColour _edgeColour, GestureDebugColour _pointColour );
	}
}
