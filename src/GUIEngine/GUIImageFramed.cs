using UnityEngine;

namespace GUIEngine
{
	/// A nine-slice image: the corners keep their size, the edges stretch along, the middle both ways.
	public class GUIImageFramed : GUIImage
	{
		private GUIRectangle m_inner;

		/// The whole texture, with frame borders _borderX wide at the sides and _borderY high at the top and bottom.
		public GUIImageFramed(Texture2D _texture, float _borderX, float _borderY)
			: base(_texture)
		{
			m_inner = new GUIRectangle(Source.X + _borderX, Source.Y + _borderY, Source.Width - 2.0f * _borderX, Source.Height - 2.0f * _borderY);
		}

		/// The part _source of the texture, whose middle (stretched) part is _inner (both in texture pixels).
		public GUIImageFramed(Texture2D _texture, GUIRectangle _source, GUIRectangle _inner)
			: base(_texture, _source)
		{
			m_inner = _inner;
		}

		public GUIImageFramed(GUIImageFramed _image)
			: base(_image)
		{
			m_inner = _image.m_inner;
		}

		internal override void Render(GUIRenderContext _context)
		{
			GUIRectangle source = Source;
			GUIRectangle dest = DrawRect;
			Vector2 scale = DrawScale;

			float[] sourceX = new float[] { source.Left, m_inner.Left, m_inner.Right, source.Right };
			float[] sourceY = new float[] { source.Top, m_inner.Top, m_inner.Bottom, source.Bottom };

			float left = (m_inner.Left - source.Left) * scale.x;
			float right = (source.Right - m_inner.Right) * scale.x;
			float top = (m_inner.Top - source.Top) * scale.y;
			float bottom = (source.Bottom - m_inner.Bottom) * scale.y;

			// borders wider than the destination shrink to fit
			if (left + right > dest.Width && left + right > 0.0f)
			{
				float shrink = dest.Width / (left + right);
				left *= shrink;
				right *= shrink;
			}
			if (top + bottom > dest.Height && top + bottom > 0.0f)
			{
				float shrink = dest.Height / (top + bottom);
				top *= shrink;
				bottom *= shrink;
			}

			float[] destX = new float[] { dest.Left, dest.Left + left, dest.Right - right, dest.Right };
			float[] destY = new float[] { dest.Top, dest.Top + top, dest.Bottom - bottom, dest.Bottom };

			int layer = DrawLayer(GUILayer.Image);
			for (int row = 0; row < 3; ++row)
			{
				for (int column = 0; column < 3; ++column)
				{
					GUIRectangle pieceSource = new GUIRectangle(sourceX[column], sourceY[row], sourceX[column + 1] - sourceX[column], sourceY[row + 1] - sourceY[row]);
					GUIRectangle pieceDest = new GUIRectangle(destX[column], destY[row], destX[column + 1] - destX[column], destY[row + 1] - destY[row]);
					_context.Renderer.DrawImage(Texture, pieceSource, pieceDest, 0.0f, DrawColour, layer, SortKey);
				}
			}
		}
	}
}
