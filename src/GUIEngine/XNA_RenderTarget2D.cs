/*
 * Declares an empty class whose constructor sets nothing and holds no data.
 */
using UnityEngine;

namespace GUIEngine
{
	public class RenderTarget2D
	{
		public RenderTarget2D()
		{
		}
	}
}
