using System.Collections.Generic;
using UnityEngine;
using Brarato;

namespace GUIEngine
{
	/// Collects a frame's GUI sprites and hands them to the global SpriteBatch, in screen pixels from the top left.
	/// Sprites are ordered by group (one a screen, in drawing order), then layer, then sort key (lower first,
	/// further back), then the order they were drawn in; layer and sort key also make the sprite depth.
	public class GUIRenderer
	{
		private struct DrawItem
		{
			public Texture Texture;
			public GUIRectangle Source;
			public GUIRectangle Dest;
			public float Rotation;
			public Font Font;
			public string Text;
			public Vector2 Scale;
			public Color Colour;
			public int Group;
			public int Layer;
			public int SortKey;
			public int Sequence;
		}

		private static SpriteBatch s_spriteBatch;

		private GUIRectangle m_bounds;
		private Texture2D m_whiteTexture;
		private List<DrawItem> m_items = new List<DrawItem>();
		private int m_group;

		public GUIRenderer(GUIRectangle _bounds)
		{
			m_bounds = _bounds;

			m_whiteTexture = new Texture2D(1, 1);
			m_whiteTexture.name = "GUI_WhiteTexture";
			m_whiteTexture.SetPixel(0, 0, Color.white);
			m_whiteTexture.Apply();
		}

		public GUIRectangle Bounds
		{
			get { return m_bounds; }
		}

		public Texture2D WhiteTexture
		{
			get { return m_whiteTexture; }
		}

		/// A quad over the whole GUI.
		public void DrawScreenQuad(Color _colour, GUILayer _layer)
		{
			DrawQuad(m_bounds, _colour, _layer);
		}

		public void DrawQuad(GUIRectangle _rect, Color _colour, GUILayer _layer)
		{
			DrawImage(m_whiteTexture, new GUIRectangle(0, 0, 1, 1), _rect, 0.0f, _colour, (int)_layer, (int)GUIDefault.SortKey.Background);
		}

		public void DebugDrawLine(Vector2 _from, Vector2 _to, float _width, Color _colour)
		{
			Vector2 delta = _to - _from;
			float length = delta.magnitude;
			if (length <= 0.0f)
			{
				return;
			}
			Vector2 centre = (_from + _to) * 0.5f;
			GUIRectangle rect = new GUIRectangle(centre.x - length * 0.5f, centre.y - _width * 0.5f, length, _width);
			DrawImage(m_whiteTexture, new GUIRectangle(0, 0, 1, 1), rect, Mathf.Atan2(delta.y, delta.x), _colour, (int)GUILayer.DebugText, (int)GUIDefault.SortKey.Object);
		}

		/// Draws _source of _texture stretched over _dest, turned by _rotation (radians) about its centre.
		internal void DrawImage(Texture _texture, GUIRectangle _source, GUIRectangle _dest, float _rotation, Color _colour, int _layer, int _sortKey)
		{
			if (_texture == null || _colour.a <= 0.0f || _dest.Width <= 0.0f || _dest.Height <= 0.0f || _source.Width <= 0.0f || _source.Height <= 0.0f)
			{
				return;
			}

			DrawItem item = new DrawItem();
			item.Texture = _texture;
			item.Source = _source;
			item.Dest = _dest;
			item.Rotation = _rotation;
			item.Colour = _colour;
			Add(item, _layer, _sortKey);
		}

		/// Draws a string with its top left at _position.
		internal void DrawText(Font _font, string _text, Vector2 _position, Vector2 _scale, float _rotation, Color _colour, int _layer, int _sortKey)
		{
			if (_font == null || string.IsNullOrEmpty(_text) || _colour.a <= 0.0f)
			{
				return;
			}

			DrawItem item = new DrawItem();
			item.Font = _font;
			item.Text = _text;
			item.Dest = new GUIRectangle(_position.x, _position.y, 0.0f, 0.0f);
			item.Scale = _scale;
			item.Rotation = _rotation;
			item.Colour = _colour;
			Add(item, _layer, _sortKey);
		}

		private void Add(DrawItem _item, int _layer, int _sortKey)
		{
			_item.Group = m_group;
			_item.Layer = _layer;
			_item.SortKey = _sortKey;
			_item.Sequence = m_items.Count;
			m_items.Add(_item);
		}

		/// Starts a frame.
		internal void Begin()
		{
			m_items.Clear();
			m_group = 0;
		}

		/// What is drawn from now on goes above everything drawn before, whatever its layer.
		internal void NextGroup()
		{
			m_group++;
		}

		/// Sorts the frame's sprites and hands them to the SpriteBatch.
		internal void End()
		{
			m_items.Sort(CompareItems);

			if (s_spriteBatch == null)
			{
				s_spriteBatch = new SpriteBatch();
			}

			s_spriteBatch.Begin(SpriteSortMode.Deferred);
			foreach (DrawItem item in m_items)
			{
				float depth = item.Layer + Mathf.Clamp(item.SortKey + 500, 0, 999) / 1000.0f;
				if (item.Text != null)
				{
					s_spriteBatch.DrawString(item.Font, item.Text, new Vector2(item.Dest.X, item.Dest.Y), item.Colour, item.Rotation, Vector2.zero, item.Scale, SpriteEffects.None, depth);
				}
				else if (item.Rotation == 0.0f)
				{
					s_spriteBatch.Draw(item.Texture, ToRectangle(item.Dest.X, item.Dest.Y, item.Dest.Width, item.Dest.Height), ToRectangle(item.Source.X, item.Source.Y, item.Source.Width, item.Source.Height), item.Colour, 0.0f, Vector2.zero, SpriteEffects.None, depth);
				}
				else
				{
					// turned about the centre: the destination's corner is its centre, the origin the source's centre
					Vector2 centre = new Vector2(item.Dest.X + item.Dest.Width * 0.5f, item.Dest.Y + item.Dest.Height * 0.5f);
					Vector2 origin = new Vector2(item.Source.Width * 0.5f, item.Source.Height * 0.5f);
					s_spriteBatch.Draw(item.Texture, ToRectangle(centre.x, centre.y, item.Dest.Width, item.Dest.Height), ToRectangle(item.Source.X, item.Source.Y, item.Source.Width, item.Source.Height), item.Colour, item.Rotation, origin, SpriteEffects.None, depth);
				}
			}
			s_spriteBatch.End();

			m_items.Clear();
		}

		private static int CompareItems(DrawItem _a, DrawItem _b)
		{
			if (_a.Group != _b.Group)
			{
				return _a.Group.CompareTo(_b.Group);
			}
			if (_a.Layer != _b.Layer)
			{
				return _a.Layer.CompareTo(_b.Layer);
			}
			if (_a.SortKey != _b.SortKey)
			{
				return _a.SortKey.CompareTo(_b.SortKey);
			}
			return _a.Sequence.CompareTo(_b.Sequence);
		}

		private static Brarato.Rectangle ToRectangle(float _x, float _y, float _width, float _height)
		{
			Brarato.Rectangle rect = new Brarato.Rectangle();
			rect.X = Mathf.RoundToInt(_x);
			rect.Y = Mathf.RoundToInt(_y);
			rect.Width = Mathf.Max(1, Mathf.RoundToInt(_width));
			rect.Height = Mathf.Max(1, Mathf.RoundToInt(_height));
			return rect;
		}
	}
}
