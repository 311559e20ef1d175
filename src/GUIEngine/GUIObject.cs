using System.Collections.Generic;
using UnityEngine;

namespace GUIEngine
{
	/// The base of everything on a GUI screen.
	/// Positions are in the parent's coordinates, screen pixels from the top left; an object's size is
	/// its ASize, else RSize times its parent's size, else the cell its parent's layout gives it, else CalcSize().
	/// Translation, Scale (about the centre) and RotationAngle are applied on top of the placed rectangle.
	public class GUIObject
	{
		/// The transform an object has on top of its placement.
		public class GUITransform
		{
			public Vector2 Translation = Vector2.zero;
			public Vector2 Scale = Vector2.one;
			public float RotationAngle = 0.0f;
		}

		private GUIContainer m_parent;
		private List<GUIEffect> m_effects = new List<GUIEffect>();
		private GUITransform m_localTransform = new GUITransform();

		private Vector2 m_aSize = Vector2.zero;
		private Vector2 m_rSize = Vector2.zero;
		private Vector2 m_aOffset = Vector2.zero;
		private Vector2 m_rOffset = Vector2.zero;
		private GUILocation m_location = GUILocation.MAX;

		private bool m_visible = true;
		private bool m_interactive = true;
		private float m_alpha = 1.0f;
		private Color m_colour = Color.white;
		private Vector2 m_inputScale = Vector2.one;
		private int m_sortKey;
		private GUILayer m_layerBias = GUILayer.Bottom;

		// the state of the last draw, in screen pixels
		private GUIRectangle m_drawRect;
		private Vector2 m_drawScale = Vector2.one;
		private Color m_drawColour = Color.white;
		private int m_drawLayerBias;

		public GUIObject()
		{
			m_sortKey = (int)GUIDefault.SortKey.Object;
		}

		public GUIContainer Parent
		{
			get { return m_parent; }
			internal set { m_parent = value; }
		}

		public int ID { get; set; }
		public string Name { get; set; }

		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		public bool Interactive
		{
			get { return m_interactive; }
			set { m_interactive = value; }
		}

		public float Alpha
		{
			get { return m_alpha; }
			set { m_alpha = value; }
		}

		public Color Colour
		{
			get { return m_colour; }
			set { m_colour = value; }
		}

		public GUITransform LocalTransform
		{
			get { return m_localTransform; }
		}

		public Vector2 Translation
		{
			get { return m_localTransform.Translation; }
			set { m_localTransform.Translation = value; }
		}

		public Vector2 Scale
		{
			get { return m_localTransform.Scale; }
			set { m_localTransform.Scale = value; }
		}

		public float RotationAngle
		{
			get { return m_localTransform.RotationAngle; }
			set { m_localTransform.RotationAngle = value; }
		}

		public int SortKey
		{
			get { return m_sortKey; }
			set { m_sortKey = value; }
		}

		/// Added to the layer of everything this object and its children draw.
		public GUILayer LayerBias
		{
			get { return m_layerBias; }
			set { m_layerBias = value; }
		}

		public Vector2 InputScale
		{
			get { return m_inputScale; }
			set { m_inputScale = value; }
		}

		#region Size and placement
		/// The size the object has before Scale.
		public Vector2 Size
		{
			get
			{
				if (HasExplicitSize)
				{
					Vector2 size = m_aSize;
					if (m_rSize != Vector2.zero && m_parent != null)
					{
						size += Vector2.Scale(m_rSize, m_parent.Size);
					}
					return size;
				}

				if (m_parent != null)
				{
					Vector2 cell;
					if (m_parent.GetCellSize(this, out cell))
					{
						return cell;
					}
				}

				return CalcSize();
			}
		}

		/// The size from the content alone (an image's texture, a text's string, a container's children).
		public virtual Vector2 CalcSize()
		{
			return Vector2.zero;
		}

		public Vector2 ASize
		{
			get { return Size; }
			set
			{
				m_aSize = value;
				m_rSize = Vector2.zero;
			}
		}

		public Vector2 RSize
		{
			get { return m_rSize; }
			set
			{
				m_rSize = value;
				m_aSize = Vector2.zero;
			}
		}

		/// Sets the width, keeping the aspect ratio.
		public float AWidth
		{
			get { return Size.x; }
			set
			{
				Vector2 aspect = AspectSize;
				ASize = new Vector2(value, aspect.x > 0.0f ? value * aspect.y / aspect.x : aspect.y);
			}
		}

		/// Sets the height, keeping the aspect ratio.
		public float AHeight
		{
			get { return Size.y; }
			set
			{
				Vector2 aspect = AspectSize;
				ASize = new Vector2(aspect.y > 0.0f ? value * aspect.x / aspect.y : aspect.x, value);
			}
		}

		/// The offset from where the parent's layout puts the object (its top left when it has no location).
		public Vector2 AOffset
		{
			get { return m_aOffset; }
			set { m_aOffset = value; }
		}

		/// An offset relative to the parent's size.
		public Vector2 ROffset
		{
			get { return m_rOffset; }
			set { m_rOffset = value; }
		}

		/// Where the parent's layout puts this object, MAX for none.
		internal GUILocation Location
		{
			get { return m_location; }
			set { m_location = value; }
		}

		internal virtual Vector2 AspectSize
		{
			get { return Size; }
		}

		/// Sets the absolute and relative sizes together (they add up).
		internal void SetSizes(Vector2 _aSize, Vector2 _rSize)
		{
			m_aSize = _aSize;
			m_rSize = _rSize;
		}

		internal bool HasExplicitSize
		{
			get { return m_aSize != Vector2.zero || m_rSize != Vector2.zero; }
		}

		/// Sized from outside its content: explicitly or by the parent's grid cell.
		internal bool HasExternalSize
		{
			get
			{
				Vector2 cell;
				return HasExplicitSize || (m_parent != null && m_parent.GetCellSize(this, out cell));
			}
		}

		/// The size the parent's layout may use to size itself: relative sizes do not count.
		internal Vector2 LayoutSize
		{
			get
			{
				if (m_rSize != Vector2.zero || m_aSize != Vector2.zero)
				{
					return m_aSize;
				}
				return CalcSize();
			}
		}

		/// The top left in the parent's coordinates, before Translation.
		internal Vector2 LocalPosition
		{
			get { return m_parent != null ? m_parent.GetChildPosition(this, Size) : m_aOffset; }
		}
		#endregion

		#region Draw state
		/// The rectangle the object was last drawn in, in screen pixels.
		public GUIRectangle DrawRect
		{
			get { return m_drawRect; }
		}

		/// The rectangle that takes touches: DrawRect scaled by InputScale about its centre.
		public GUIRectangle InputRect
		{
			get
			{
				float w = m_drawRect.Width * m_inputScale.x;
				float h = m_drawRect.Height * m_inputScale.y;
				return new GUIRectangle(m_drawRect.X + (m_drawRect.Width - w) * 0.5f, m_drawRect.Y + (m_drawRect.Height - h) * 0.5f, w, h);
			}
		}

		internal Vector2 DrawScale
		{
			get { return m_drawScale; }
		}

		internal Color DrawColour
		{
			get { return m_drawColour; }
		}

		internal int DrawLayer(GUILayer _layer)
		{
			return Mathf.Clamp((int)_layer + m_drawLayerBias, (int)GUILayer.Bottom, (int)GUILayer.Top);
		}

		/// Multiplies the alpha of the object and its children when drawn.
		internal virtual float DrawAlphaFactor
		{
			get { return 1.0f; }
		}

		/// Works out the screen rectangle, scale, colour and layer of this object from its parent's last draw.
		internal void UpdateDrawState()
		{
			Vector2 size = Size;
			Vector2 scaledSize = Vector2.Scale(size, Scale);
			Vector2 topLeft = LocalPosition + Translation + (size - scaledSize) * 0.5f;
			SetDrawState(topLeft, scaledSize, Scale);
		}

		/// Works out the draw state to fill the parent's rectangle (backgrounds).
		internal void UpdateDrawStateFill()
		{
			Vector2 size = m_parent != null ? m_parent.Size : Size;
			SetDrawState(Vector2.zero, size, Vector2.one);
		}

		private void SetDrawState(Vector2 _topLeft, Vector2 _size, Vector2 _scale)
		{
			Color colour = m_colour;
			colour.a *= m_alpha * DrawAlphaFactor;

			if (m_parent != null)
			{
				GUIRectangle parentRect = m_parent.m_drawRect;
				Vector2 parentScale = m_parent.m_drawScale;
				_topLeft = new Vector2(parentRect.X, parentRect.Y) + Vector2.Scale(_topLeft, parentScale);
				_size = Vector2.Scale(_size, parentScale);
				_scale = Vector2.Scale(_scale, parentScale);
				colour = colour * m_parent.m_drawColour;
				m_drawLayerBias = m_parent.m_drawLayerBias + (int)m_layerBias;
			}
			else
			{
				m_drawLayerBias = (int)m_layerBias;
			}

			m_drawRect = new GUIRectangle(_topLeft.x, _topLeft.y, _size.x, _size.y);
			m_drawScale = _scale;
			m_drawColour = colour;
		}
		#endregion

		#region Hierarchy
		public void Detach()
		{
			if (m_parent != null)
			{
				m_parent.Remove(this);
			}
		}

		public virtual void Die()
		{
			Detach();
		}
		#endregion

		#region Effects
		public List<GUIEffect> Effects
		{
			get { return m_effects; }
		}

		public void AddEffect(GUIEffect _effect)
		{
			if (_effect.Owner != null && _effect.Owner != this)
			{
				_effect.Owner.RemoveEffect(_effect);
			}
			if (!m_effects.Contains(_effect))
			{
				m_effects.Add(_effect);
			}
			_effect.Owner = this;
		}

		public void RemoveEffect(GUIEffect _effect)
		{
			m_effects.Remove(_effect);
			if (_effect.Owner == this)
			{
				_effect.Owner = null;
			}
		}
		#endregion

		/// Runs the effects (over a copy of the list: effects may remove themselves).
		public virtual void Update(GUIUpdateContext _context)
		{
			if (m_effects.Count == 0)
			{
				return;
			}

			GUIEffect[] effects = m_effects.ToArray();
			foreach (GUIEffect effect in effects)
			{
				if (effect.Owner == this)
				{
					effect.UpdateEffect(_context);
				}
			}
		}

		public virtual void Draw(GUIRenderContext _context)
		{
			if (m_visible)
			{
				UpdateDrawState();
				Render(_context);
			}
		}

		/// Draws the object's own sprites from its draw state.
		internal virtual void Render(GUIRenderContext _context)
		{
		}

		public virtual void HandleInput(GUIInputContext _context)
		{
		}
	}
}
