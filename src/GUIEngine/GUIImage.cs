using UnityEngine;

namespace GUIEngine
{
	/// A texture, or a part of one, stretched over the object's rectangle.
	public class GUIImage : GUIObject
	{
		private Texture2D m_texture;
		private GUIRectangle m_source;

		public GUIImage(Texture2D _texture)
		{
			SortKey = (int)GUIDefault.SortKey.Image;
			m_texture = _texture;
			m_source = _texture != null ? new GUIRectangle(0, 0, _texture.width, _texture.height) : new GUIRectangle(0, 0, 0, 0);
		}

		/// The part _crop of the texture (texture pixels from its top left).
		public GUIImage(Texture2D _texture, GUIRectangle _crop)
		{
			SortKey = (int)GUIDefault.SortKey.Image;
			m_texture = _texture;
			m_source = _crop;
		}

		/// The same picture as _image (its size, place and effects are not copied).
		public GUIImage(GUIImage _image)
		{
			SortKey = (int)GUIDefault.SortKey.Image;
			if (_image != null)
			{
				m_texture = _image.m_texture;
				m_source = _image.m_source;
			}
		}

		internal Texture2D Texture
		{
			get { return m_texture; }
		}

		internal GUIRectangle Source
		{
			get { return m_source; }
		}

		/// The size of the picture in texture pixels.
		public Vector2 NativeSize
		{
			get { return m_source.Size; }
		}

		/// Where the image is in its parent (its top left, before Translation).
		public Vector2 Position
		{
			get { return LocalPosition; }
		}

		/// Sizes the image to the largest rectangle of aspect ratio _aspect (width / height) inside _width x _height.
		public void AFit(float _width, float _height, float _aspect)
		{
			if (_aspect <= 0.0f || _height <= 0.0f)
			{
				ASize = new Vector2(_width, _height);
			}
			else if (_width / _height > _aspect)
			{
				ASize = new Vector2(_height * _aspect, _height);
			}
			else
			{
				ASize = new Vector2(_width, _width / _aspect);
			}
		}

		public override Vector2 CalcSize()
		{
			return NativeSize;
		}

		internal override Vector2 AspectSize
		{
			get { return NativeSize; }
		}

		internal override void Render(GUIRenderContext _context)
		{
			_context.Renderer.DrawImage(m_texture, m_source, DrawRect, RotationAngle, DrawColour, DrawLayer(GUILayer.Image), SortKey);
		}
	}
}
