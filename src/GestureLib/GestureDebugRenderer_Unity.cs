/*
 * Implements the debug renderer interface with a drawing method that draws nothing.
 */
using UnityEngine;

namespace GestureLib
{
	public class GestureDebugRenderer_Unity : IGestureDebugRenderer
	{
		public void DrawPointCollection(GesturePointCollection _pointCollection, GestureDebugColour _edgeColour, GestureDebugColour _pointColour)
		{

		}
	}
}
