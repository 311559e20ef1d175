/*
 * Holds a rectangle as its top-left corner plus a size, and derives its edges and an inclusive
 * point test from those four fields.
 */
using UnityEngine;

namespace GUIEngine
{
	/// A rectangle in GUI coordinates: screen pixels from the top left.
	public struct GUIRectangle
	{
		private float m_x;
		private float m_y;
		private float m_width;
		private float m_height;

		public GUIRectangle(float _x, float _y, float _width, float _height)
		{
			m_x = _x;
			m_y = _y;
			m_width = _width;
			m_height = _height;
		}

		public float X
		{
			get { return m_x; }
			set { m_x = value; }
		}

		public float Y
		{
			get { return m_y; }
			set { m_y = value; }
		}

		public float Width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public float Height
		{
			get { return m_height; }
			set { m_height = value; }
		}

		public float Left { get { return m_x; } }
		/// <summary>
		/// Right and Bottom are computed on each read, so setting X or Width moves them: X 10 and
		/// Width 5 give Right 15.
		/// </summary>
		public float Right { get { return m_x + m_width; } }
		public float Top { get { return m_y; } }
		public float Bottom { get { return m_y + m_height; } }

		public Vector2 Size { get { return new Vector2(m_width, m_height); } }

		public bool Contains(float _x, float _y)
		{
			// Points on the edges count as inside, including Right and Bottom. With a negative
			// width or height, no point passes.
			return _x >= Left && _x <= Right && _y >= Top && _y <= Bottom;
		}

		public bool Contains(Vector2 _point)
		{
			return Contains(_point.x, _point.y);
		}

		public override string ToString()
		{
			return "(" + m_x + "," + m_y + " " + m_width + "x" + m_height + ")";
		}
	}
}
