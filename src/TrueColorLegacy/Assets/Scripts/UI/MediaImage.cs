using UnityEngine;

namespace MediaUtils
{
	/// <summary>
	/// A picture to show as the photo backdrop: one from the camera or the photo album, read from the
	/// camera plug-in, or a texture the game already holds.
	/// </summary>
	public class MediaImage
	{
		#region "Member Variables"
		/* Frames a freed texture is kept for, as it may still be drawn this frame */
		private const int c_freeTextureDelay = 2;

		/* The picture as the camera plug-in hands it over (an image file); null until fetched */
		private byte[] m_pictureData;

		/* Size of the texture the picture is loaded into, before loading sets it to the picture's */
		private int m_textureWidth;
		private int m_textureHeight;

		/* The texture drawn; null until the picture is processed */
		private Texture2D m_texture;

		/* Did this image create its texture (and so destroys it when freed)? */
		private bool m_ownsTexture;

		/* Has picture processing been initiated and not finished? */
		private bool m_processing;

		/* How the picture is turned on screen */
		private ImageOrientation m_orientation;

		/* The picture as it came, one int a pixel (0xAARRGGBB), rows from the top */
		private int m_sourceWidth;
		private int m_sourceHeight;
		private int[] m_sourceData;

		#endregion

		#region "Constructor"
		/* A picture from the camera plug-in: _pictureData are its bytes, or null to fetch them from the plug-in */
		public MediaImage(byte[] _pictureData, int _width, int _height)
		{
			m_pictureData = _pictureData;
			m_textureWidth = _width;
			m_textureHeight = _height;
			m_orientation = ImageOrientation.OR_None;
		}

		/* A texture the game holds, ready to draw; it stays the owner's */
		public MediaImage(Texture2D _texture)
		{
			m_texture = _texture;
			m_ownsTexture = false;
			m_orientation = ImageOrientation.OR_None;
			if (_texture != null)
			{
				m_sourceWidth = _texture.width;
				m_sourceHeight = _texture.height;
			}
		}

		#endregion
		#region Public Properties

		public Texture2D RenderTexture
		{
			get
			{
				return m_texture;
			}
		}

		public ImageOrientation Orientation
		{
			get
			{
				return m_orientation;
			}
		}

		public int SourceWidth
		{
			get
			{
				return m_sourceWidth;
			}
		}

		public int SourceHeight
		{
			get
			{
				return m_sourceHeight;
			}
		}

		public int[] SourceData
		{
			get
			{
				return m_sourceData;
			}
		}

		#endregion

		#region "Public Methods"
		/* Fetches the picture from the camera plug-in, while it still holds it; ProcessPicture does the rest */
		public void InitiatePictureProcessing()
		{
			FetchPictureData();
			// Set even when no bytes came back, so the next ProcessPicture ends with a null
			// texture and a warning.
			m_processing = true;
		}

		/* Loads the fetched picture into the texture; true once the picture is ready to draw */
		public bool ProcessPicture()
		{
			if (m_processing)
			{
				Texture2D texture = LoadPicture();
				if (texture == null)
				{
					Debug.LogWarning("MediaImage: the picture could not be read");
				}

				// The old texture goes even when loading failed, so a picture that cannot be read
				// leaves nothing to draw.
				FreeTexture();
				m_texture = texture;
				m_ownsTexture = true;
				// The bytes are dropped once loaded; with no texture, a later load asks the
				// plug-in again.
				m_pictureData = null;
				m_processing = false;
			}

			// Also true when processing was never initiated.
			return (m_processing == false);
		}

		/* Turns the picture a quarter turn clockwise on screen */
		public void Rotate90DegreesClockwise()
		{
			// Steps through the orientations below OR_Max and wraps back to the value 0.
			m_orientation = (ImageOrientation)(((int)m_orientation + 1) % (int)ImageOrientation.OR_Max);
		}

		/* Fills SourceData with the picture's pixels, for the QR code reader */
		public void CreateBitmap()
		{
			// Reuses the drawn texture; otherwise a temporary one is loaded and destroyed below.
			Texture2D texture = (m_texture != null) ? m_texture : LoadPicture();
			if (texture == null)
			{
				Debug.LogWarning("MediaImage: the picture could not be read");
				m_sourceData = null;
				return;
			}

			// Unity's rows go from the bottom up: turn them over
			Color32[] pixels = texture.GetPixels32();
			m_sourceData = new int[m_sourceWidth * m_sourceHeight];
			for (int y = 0; y < m_sourceHeight; ++y)
			{
				// For 640 by 480, source row 0 reads texture row 479, from index 479 * 640 =
				// 306560.
				int from = (m_sourceHeight - 1 - y) * m_sourceWidth;
				int to = y * m_sourceWidth;
				for (int x = 0; x < m_sourceWidth; ++x)
				{
					Color32 pixel = pixels[from + x];
					// Alpha of 128 or more sets the sign bit: opaque white packs to 0xFFFFFFFF,
					// which is -1.
					m_sourceData[to + x] = (pixel.a << 24) | (pixel.r << 16) | (pixel.g << 8) | pixel.b;
				}
			}

			if (texture != m_texture)
			{
				Object.Destroy(texture);
			}
		}

		/* Lets go of the texture, destroying it if this image made it */
		public void FreeTexture()
		{
			if ((m_texture != null) && m_ownsTexture)
			{
				UnityTextureDestroyer.Destroy(m_texture, c_freeTextureDelay);
			}
			// A texture this image does not own is only dropped, never destroyed.
			m_texture = null;
		}

		#endregion

		#region "Private Methods"
		private void FetchPictureData()
		{
			if (m_pictureData == null)
			{
				// Bytes given to the constructor are kept; the plug-in is asked only when there
				// are none.
				m_pictureData = SystemInformation.GetJavaCameraObject.Call<byte[]>("GetPhotoData", new object[] {});
			}
		}

		/* A new texture holding the picture, or null when there is none or it cannot be read */
		private Texture2D LoadPicture()
		{
			FetchPictureData();
			if (m_pictureData == null)
			{
				return null;
			}

			// This size is only a start: LoadImage resizes the texture to the picture's own size.
			Texture2D texture = new Texture2D(m_textureWidth, m_textureHeight);
			if (texture.LoadImage(m_pictureData) == false)
			{
				Object.Destroy(texture);
				return null;
			}

			m_sourceWidth = texture.width;
			m_sourceHeight = texture.height;
			return texture;
		}

		#endregion
	}
}
