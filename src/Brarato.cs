/*
 * Defines an integer rectangle with position and size, plus enums for sprite sort order and flip
 * effects.
 */
using System.Xml.Serialization;
using UnityEngine;

#pragma warning disable 0414, 0219

namespace Brarato
{
	public struct Rectangle
	{
		/// <summary>
		/// Fields start at zero when unassigned.
		/// </summary>
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}
	
	// stubs for Xna stuff we dont use
	public enum SpriteSortMode
    {
        BackToFront,
        FrontToBack,
        Texture,
        Deferred,
        Immediate,
    };
    
	public enum SpriteEffects
    {
        None,
        FlipHorizontally,
        FlipVertically
    };

} // namespace Brarato
