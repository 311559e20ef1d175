/*
 * Holds a sprite sort mode, which starts as Deferred on construction.
 */
using UnityEngine;

namespace GUIEngine
{
	public class RenderState
	{
		public RenderState ()
		{
			SortMode = Brarato.SpriteSortMode.Deferred;
		}
		
		public Brarato.SpriteSortMode SortMode { get; set; }
	}
}
