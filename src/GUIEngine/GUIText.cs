using UnityEngine;

namespace GUIEngine
{
	/// A string in a font, its size measured with SpriteBatchExtensions.MeasureString, drawn with an optional drop shadow.
	public class GUIText : GUIObject
	{
		private static readonly Vector2 ShadowOffset = new Vector2(2.0f, 2.0f);

		private Font m_font;
		private string m_text;
		private bool m_dropShadow = true;
		private Color m_shadowColour = GUIColour.Black * 0.5f;
		private bool m_autoSize = true;

		// the last measure
		private string m_measuredText;
		private Font m_measuredFont;
		private float m_measuredScale;
		private Vector2 m_measuredSize;

		public GUIText(Font _font, string _text)
		{
			SortKey = (int)GUIDefault.SortKey.Text;
			m_font = _font;
			m_text = _text ?? string.Empty;
		}

		public string Text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		internal Font Font
		{
			get { return m_font; }
		}

		public bool DropShadow
		{
			get { return m_dropShadow; }
			set { m_dropShadow = value; }
		}

		public Color ShadowColour
		{
			get { return m_shadowColour; }
			set { m_shadowColour = value; }
		}

		/// When true the text's size follows its string (any size set before is dropped).
		public bool AutoSize
		{
			get { return m_autoSize; }
			set
			{
				m_autoSize = value;
				if (m_autoSize)
				{
					SetSizes(Vector2.zero, Vector2.zero);
				}
			}
		}

		public override Vector2 CalcSize()
		{
			if (m_text.Length == 0)
			{
				return Vector2.zero;
			}

			if (m_measuredText != m_text || m_measuredFont != m_font || m_measuredScale != SpriteBatch.FontScale)
			{
				m_measuredText = m_text;
				m_measuredFont = m_font;
				m_measuredScale = SpriteBatch.FontScale;
				m_measuredSize = m_font.MeasureString(m_text);
			}
			return m_measuredSize;
		}

		internal override void Render(GUIRenderContext _context)
		{
			if (m_font == null || m_text.Length == 0)
			{
				return;
			}

			GUIRectangle rect = DrawRect;
			Vector2 position = new Vector2(rect.X, rect.Y);
			int layer = DrawLayer(GUILayer.Text);
			Color colour = DrawColour;

			if (m_dropShadow)
			{
				Color shadow = m_shadowColour;
				shadow.a *= colour.a;
				_context.Renderer.DrawText(m_font, m_text, position + Vector2.Scale(ShadowOffset, DrawScale), DrawScale, RotationAngle, shadow, layer, SortKey);
			}
			_context.Renderer.DrawText(m_font, m_text, position, DrawScale, RotationAngle, colour, layer, SortKey);
		}
	}
}
