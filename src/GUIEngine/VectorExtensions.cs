/*
 * Small static helpers: extension methods that read a texture's pixel size and multiply two
 * colours, plus GUIColour, a table of named colours. Most colours are given as 0–255 channel
 * values divided by 255 to fit Unity's 0–1 range. The readonly fields are built once, and since
 * Color is a struct, each property hands back a copy that callers can change freely.
 */
using UnityEngine;

namespace GUIEngine
{
	#region Texture2D
	public static class Texture2DExtensionMethods
	{
		public static int GetWidth(this Texture2D _tex)
		{
			return _tex.width;
		}

		public static int GetHeight(this Texture2D _tex)
		{
			return _tex.height;
		}
	}
	#endregion

	#region Colours
	public static class ColorExtensionMethods
	{
		/// <summary>
		/// Unity's Color * operator multiplies channel by channel, including alpha, so multiplying
		/// by White returns the colour unchanged.
		/// </summary>
		public static Color Multiply(this Color _a, Color _b)
		{
			return _a * _b;
		}
	}

	public static class GUIColour
	{
		public static Color Black { get { return Color.black; } }
		public static Color White { get { return Color.white; } }
		
		private static readonly Color lightgrey = new Color(211.0f / 255.0f, 211.0f / 255.0f, 211.0f / 255.0f);
		public static Color LightGrey { get { return lightgrey; } }
		
		private static readonly Color grey = new Color(128.0f / 255.0f, 128.0f / 255.0f, 128.0f / 255.0f);
		public static Color Grey { get { return grey; } }
		
		public static Color Yellow { get { return Color.yellow; } }
		public static Color Red { get { return Color.red; } }
		
		private static readonly Color turquoise = new Color(64.0f / 255.0f, 224.0f / 255.0f, 208.0f / 255.0f);
		public static Color Turquoise { get { return turquoise; } }
		
		/// <summary>
		/// All four channels, alpha included, are zero here, while the three-argument colours above
		/// and below get an alpha of 1.
		/// </summary>
		private static readonly Color transparent = new Color(0, 0, 0, 0);
		public static Color Transparent { get { return transparent; } }
		
		private static readonly Color tomato = new Color(255.0f / 255.0f, 99.0f / 255.0f, 71.0f / 255.0f);
		public static Color Tomato { get { return tomato; } }

		private static readonly Color springgreen = new Color(0.0f / 255.0f, 255.0f / 255.0f, 127.0f / 255.0f);
		public static Color SpringGreen { get { return springgreen; } }
		
		private static readonly Color orangered = new Color(255.0f / 255.0f, 69.0f / 255.0f, 0.0f / 255.0f);
		public static Color OrangeRed { get { return orangered; } }
		
		private static readonly Color yellowgreen = new Color(221.0f / 255.0f, 245.0f / 255.0f, 55.0f / 255.0f);
		public static Color YellowGreen { get { return yellowgreen; } }
		
		private static readonly Color orange = new Color(245.0f / 255.0f, 214.0f / 255.0f, 67.0f / 255.0f);
		public static Color Orange { get { return orange; } }
		
		private static readonly Color darkorange = new Color(196.0f / 255.0f, 0.67137253f, 0.2101961f);
		public static Color DarkOrange { get { return darkorange; } }

		/// <summary>
		/// Each channel is divided by 255 with alpha left at 1, so RGB(255, 99, 71) gives (1,
		/// 0.388, 0.278); values outside 0–255 are passed through unclamped.
		/// </summary>
		public static Color RGB(int r, int g, int b)
		{
			return new Color(r / 255.0f, g / 255.0f, b / 255.0f);
		}
	}
	#endregion
}
