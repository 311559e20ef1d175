using System.Collections.Generic;
using UnityEngine;

namespace GUIEngine
{
	/// An object holding children placed by its Layout, with an optional Background stretched over it
	/// and an optional Legend text centred in it. Without a size of its own it is sized by its content.
	public class GUIContainer : GUIObject
	{
		private List<GUIObject> m_children = new List<GUIObject>();
		private GUILayout m_layout;
		private GUIImage m_background;
		private GUIText m_legend;
		private Vector2 m_textPadding = new Vector2(16.0f, 8.0f);

		public GUIContainer()
		{
			SortKey = (int)GUIDefault.SortKey.Container;
			Layout = new GUILayout();
		}

		public GUIContainer(GUIRectangle _bounds)
			: this()
		{
			ASize = _bounds.Size;
			AOffset = new Vector2(_bounds.X, _bounds.Y);
		}

		public GUIContainer(GUIImage _background, GUIText _legend)
			: this()
		{
			Background = _background;
			Legend = _legend;
		}

		public GUIContainer(Vector2 _aSize, Vector2 _aOffset, Vector2 _rSize, Vector2 _rOffset, GUIImageFramed _background, GUIText _legend)
			: this()
		{
			SetSizes(_aSize, _rSize);
			AOffset = _aOffset;
			ROffset = _rOffset;
			Background = _background;
			Legend = _legend;
		}

		public List<GUIObject> Children
		{
			get { return m_children; }
		}

		public GUILayout Layout
		{
			get { return m_layout; }
			set
			{
				m_layout = value ?? new GUILayout();
				m_layout.Container = this;
			}
		}

		public GUIImage Background
		{
			get { return m_background; }
			set
			{
				if (m_background != null && m_background.Parent == this)
				{
					m_background.Parent = null;
				}
				m_background = value;
				if (m_background != null)
				{
					m_background.Detach();
					m_background.Parent = this;
				}
			}
		}

		public virtual GUIText Legend
		{
			get { return m_legend; }
			set
			{
				if (m_legend != null && m_legend.Parent == this)
				{
					m_legend.Parent = null;
				}
				m_legend = value;
				if (m_legend != null)
				{
					m_legend.Detach();
					m_legend.Parent = this;
				}
			}
		}

		/// Space kept around the Legend when the container is sized by it.
		public Vector2 TextPadding
		{
			get { return m_textPadding; }
			set { m_textPadding = value; }
		}

		#region Children
		/// Adds a child where it is: at its AOffset, or wherever the Layout puts it.
		public void Add(GUIObject _object)
		{
			Attach(_object);
		}

		/// Adds a child with its top left at _position.
		public void Add(GUIObject _object, Vector2 _position)
		{
			Attach(_object);
			_object.Location = GUILocation.MAX;
			_object.AOffset = _position;
		}

		public void Remove(GUIObject _object)
		{
			if (_object == null)
			{
				return;
			}

			if (m_children.Remove(_object))
			{
				_object.Parent = null;
			}
			else if (_object == m_background)
			{
				Background = null;
			}
			else if (_object == m_legend)
			{
				Legend = null;
			}
		}

		/// Removes every child (the Background and Legend stay).
		public void Clear()
		{
			foreach (GUIObject child in m_children)
			{
				child.Parent = null;
			}
			m_children.Clear();
		}

		internal void Attach(GUIObject _object)
		{
			if (_object.Parent == this && m_children.Contains(_object))
			{
				return;
			}
			_object.Detach();
			m_children.Add(_object);
			_object.Parent = this;
		}
		#endregion

		#region Size and placement
		/// The size of the layout's children, of the Legend with TextPadding around it, and of a Background
		/// given a size of its own, whichever is larger.
		public override Vector2 CalcSize()
		{
			Vector2 size = m_layout.CalcSize(this);
			if (m_legend != null)
			{
				size = Vector2.Max(size, m_legend.LayoutSize + m_textPadding * 2.0f);
			}
			if (m_background != null && m_background.HasExplicitSize)
			{
				size = Vector2.Max(size, m_background.LayoutSize);
			}
			return size;
		}

		internal bool GetCellSize(GUIObject _child, out Vector2 _size)
		{
			if (_child == m_background || _child == m_legend)
			{
				_size = Vector2.zero;
				return false;
			}
			return m_layout.GetCellSize(this, _child, out _size);
		}

		internal Vector2 GetChildPosition(GUIObject _child, Vector2 _childSize)
		{
			if (_child == m_legend)
			{
				return (Size - _childSize) * 0.5f;
			}
			if (_child == m_background)
			{
				return Vector2.zero;
			}
			return m_layout.GetPosition(this, _child, _childSize);
		}
		#endregion

		public override void Update(GUIUpdateContext _context)
		{
			base.Update(_context);

			if (m_background != null)
			{
				m_background.Update(_context);
			}

			GUIObject[] children = m_children.ToArray();
			foreach (GUIObject child in children)
			{
				if (child.Parent == this)
				{
					child.Update(_context);
				}
			}

			if (m_legend != null)
			{
				m_legend.Update(_context);
			}
		}

		public override void Draw(GUIRenderContext _context)
		{
			if (!Visible)
			{
				return;
			}

			UpdateDrawState();

			if (m_background != null && m_background.Visible)
			{
				m_background.UpdateDrawStateFill();
				m_background.Render(_context);
			}

			GUIObject[] children = m_children.ToArray();
			foreach (GUIObject child in children)
			{
				if (child.Visible && child.Parent == this)
				{
					child.Draw(_context);
				}
			}

			if (m_legend != null)
			{
				m_legend.Draw(_context);
			}
		}

		/// Offers the touch to the visible, interactive children, the last drawn (topmost) first.
		public override void HandleInput(GUIInputContext _context)
		{
			if (!Interactive)
			{
				return;
			}

			GUIObject[] children = m_children.ToArray();
			for (int i = children.Length - 1; i >= 0; --i)
			{
				GUIObject child = children[i];
				if (child.Visible && child.Interactive && child.Parent == this)
				{
					child.HandleInput(_context);
				}
			}
		}
	}
}
