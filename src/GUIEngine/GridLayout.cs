using UnityEngine;

namespace GUIEngine
{
	/// Lays a container's children out in rows and columns, in the order they were added, each centred in
	/// its cell (plus its offset). Children without a size of their own take the cell's size.
	/// A container with a size of its own (or one given by its parent) is divided into the cells;
	/// otherwise, with AutoSize (the default), the cells take the size of the largest child and size the container.
	public class GridLayout : GUILayout
	{
		private int m_rows;
		private int m_columns;
		private bool m_autoSize = true;

		public GridLayout(int _rows, int _columns)
		{
			m_rows = _rows;
			m_columns = _columns;
		}

		public GridLayout(int _rows, int _columns, Vector2 _cellSpacing)
			: this(_rows, _columns)
		{
			ACellSpacing = _cellSpacing;
		}

		public bool AutoSize
		{
			get { return m_autoSize; }
			set { m_autoSize = value; }
		}

		/// The size of a cell in the container last given this layout.
		public Vector2 CellSize
		{
			get { return Container != null ? CalcCellSize(Container) : Vector2.zero; }
		}

		private int Columns
		{
			get { return Mathf.Max(m_columns, 1); }
		}

		private int Rows(GUIContainer _container)
		{
			int needed = (_container.Children.Count + Columns - 1) / Columns;
			return Mathf.Max(Mathf.Max(m_rows, needed), 1);
		}

		private Vector2 CalcCellSize(GUIContainer _container)
		{
			if (_container.HasExternalSize)
			{
				int rows = Rows(_container);
				Vector2 inner = _container.Size - ABorderLeftTop - ABorderRightBottom;
				return new Vector2(
					Mathf.Max(0.0f, (inner.x - ACellSpacing.x * (Columns - 1)) / Columns),
					Mathf.Max(0.0f, (inner.y - ACellSpacing.y * (rows - 1)) / rows));
			}

			Vector2 cell = Vector2.zero;
			if (m_autoSize)
			{
				foreach (GUIObject child in _container.Children)
				{
					cell = Vector2.Max(cell, child.LayoutSize);
				}
			}
			return cell;
		}

		internal override bool GetCellSize(GUIContainer _container, GUIObject _child, out Vector2 _size)
		{
			if (_child.HasExplicitSize)
			{
				_size = Vector2.zero;
				return false;
			}
			_size = CalcCellSize(_container);
			return true;
		}

		internal override Vector2 GetPosition(GUIContainer _container, GUIObject _child, Vector2 _childSize)
		{
			int index = _container.Children.IndexOf(_child);
			if (index < 0)
			{
				return base.GetPosition(_container, _child, _childSize);
			}

			Vector2 cell = CalcCellSize(_container);
			int row = index / Columns;
			int column = index % Columns;
			Vector2 origin = ABorderLeftTop + new Vector2(column * (cell.x + ACellSpacing.x), row * (cell.y + ACellSpacing.y));
			return origin + (cell - _childSize) * 0.5f + _child.AOffset + Vector2.Scale(_child.ROffset, _container.Size);
		}

		internal override Vector2 CalcSize(GUIContainer _container)
		{
			if (_container.Children.Count == 0)
			{
				return Vector2.zero;
			}

			Vector2 cell = CalcCellSize(_container);
			int rows = Rows(_container);
			return new Vector2(
				cell.x * Columns + ACellSpacing.x * (Columns - 1),
				cell.y * rows + ACellSpacing.y * (rows - 1)) + ABorderLeftTop + ABorderRightBottom;
		}
	}
}
