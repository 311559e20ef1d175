using UnityEngine;

namespace GUIEngine
{
	/// Places a container's children in the nine GUILocation cells inside its borders, each child at its
	/// cell's corner, edge or centre plus its offset. A container with no size of its own is sized by its
	/// layout: after Begin()/End() the cells are stacked (a row's cells side by side with ACellSpacing
	/// between them, the rows one above the other); otherwise it grows to hold each child where it is put.
	public class GUILayout
	{
		private GUIContainer m_container;
		private Vector2 m_aBorderLeftTop = Vector2.zero;
		private Vector2 m_aBorderRightBottom = Vector2.zero;
		private Vector2 m_aCellSpacing = Vector2.zero;
		private int m_batchDepth;
		private bool m_stacked;

		public GUILayout()
		{
		}

		/// The container last given this layout.
		internal GUIContainer Container
		{
			get { return m_container; }
			set { m_container = value; }
		}

		public Vector2 ABorder
		{
			get { return m_aBorderLeftTop; }
			set
			{
				m_aBorderLeftTop = value;
				m_aBorderRightBottom = value;
			}
		}

		public Vector2 ABorderLeftTop
		{
			get { return m_aBorderLeftTop; }
			set { m_aBorderLeftTop = value; }
		}

		public Vector2 ABorderRightBottom
		{
			get { return m_aBorderRightBottom; }
			set { m_aBorderRightBottom = value; }
		}

		public Vector2 ACellSpacing
		{
			get { return m_aCellSpacing; }
			set { m_aCellSpacing = value; }
		}

		/// Starts a batch of adds.
		public void Begin()
		{
			m_batchDepth++;
		}

		/// Ends a batch of adds: from now on an unsized container is sized by stacking its cells.
		public void End()
		{
			if (m_batchDepth > 0)
			{
				m_batchDepth--;
			}
			if (m_batchDepth == 0)
			{
				m_stacked = true;
			}
		}

		public void Add(GUIObject _object, GUILocation _location)
		{
			Add(_object, _location, Vector2.zero);
		}

		public void Add(GUIObject _object, GUILocation _location, Vector2 _offset)
		{
			m_container.Attach(_object);
			_object.Location = _location;
			_object.AOffset = _offset;
		}

		/// The size a child gets from the layout, when the layout decides it.
		internal virtual bool GetCellSize(GUIContainer _container, GUIObject _child, out Vector2 _size)
		{
			_size = Vector2.zero;
			return false;
		}

		/// The top left of a child in the container's coordinates.
		internal virtual Vector2 GetPosition(GUIContainer _container, GUIObject _child, Vector2 _childSize)
		{
			Vector2 containerSize = _container.Size;
			Vector2 offset = _child.AOffset + Vector2.Scale(_child.ROffset, containerSize);
			GUILocation location = _child.Location;
			if (location == GUILocation.MAX)
			{
				return offset;
			}

			int column = (int)location % 3;
			int row = (int)location / 3;
			return new Vector2(
				Place(column, containerSize.x, m_aBorderLeftTop.x, m_aBorderRightBottom.x, _childSize.x),
				Place(row, containerSize.y, m_aBorderLeftTop.y, m_aBorderRightBottom.y, _childSize.y)) + offset;
		}

		private static float Place(int _cell, float _size, float _borderBefore, float _borderAfter, float _childSize)
		{
			switch (_cell)
			{
				case 0:
					return _borderBefore;
				case 1:
					return _borderBefore + (_size - _borderBefore - _borderAfter - _childSize) * 0.5f;
				default:
					return _size - _borderAfter - _childSize;
			}
		}

		/// The size the children need, borders included.
		internal virtual Vector2 CalcSize(GUIContainer _container)
		{
			Vector2[] cells = new Vector2[(int)GUILocation.MAX];
			bool[] used = new bool[(int)GUILocation.MAX];
			Vector2 free = Vector2.zero;

			foreach (GUIObject child in _container.Children)
			{
				Vector2 size = child.LayoutSize;
				Vector2 offset = child.AOffset;
				GUILocation location = child.Location;
				if (location == GUILocation.MAX)
				{
					free = Vector2.Max(free, offset + size);
				}
				else
				{
					Vector2 extent = size + new Vector2(Mathf.Abs(offset.x), Mathf.Abs(offset.y));
					cells[(int)location] = Vector2.Max(cells[(int)location], extent);
					used[(int)location] = true;
				}
			}

			Vector2 content = Vector2.zero;
			if (m_stacked)
			{
				int rows = 0;
				for (int row = 0; row < 3; ++row)
				{
					float width = 0.0f;
					float height = 0.0f;
					int columns = 0;
					for (int column = 0; column < 3; ++column)
					{
						int cell = row * 3 + column;
						if (used[cell])
						{
							width += cells[cell].x;
							height = Mathf.Max(height, cells[cell].y);
							columns++;
						}
					}
					if (columns > 0)
					{
						width += m_aCellSpacing.x * (columns - 1);
						content.x = Mathf.Max(content.x, width);
						content.y += height;
						rows++;
					}
				}
				if (rows > 1)
				{
					content.y += m_aCellSpacing.y * (rows - 1);
				}
			}
			else
			{
				for (int cell = 0; cell < cells.Length; ++cell)
				{
					content = Vector2.Max(content, cells[cell]);
				}
			}

			bool any = _container.Children.Count > 0;
			content = Vector2.Max(content, free);
			return any ? content + m_aBorderLeftTop + m_aBorderRightBottom : Vector2.zero;
		}
	}
}
