/*
 * Reports the screen size as a rectangle at the origin, read when a viewport is built.
 */
using UnityEngine;

namespace GUIEngine
{
	public class GraphicsDevice
	{
		public VP Viewport;

		public class VP
		{
			public GUIRectangle Bounds;

			public VP()
			{
				Bounds = new GUIRectangle(0, 0, Screen.width, Screen.height);
			}
		}
	}
}
