using UnityEngine;

namespace MediaUtils
{
	/// <summary>
	/// Grabs a rendered frame into a texture (PhotoGrab calls in from the render and end-of-frame
	/// hooks) and saves pictures to the photo album through the camera plug-in.
	/// </summary>
	public class RenderTargetProcessor
	{
		#region "Member Variables"
		private enum GrabState
		{
			GS_Idle = 0,
			GS_Waiting,
			GS_Complete
		}

		/* Where the grab stands */
		private GrabState m_grabState;

		/* Grab the camera's image as it is rendered (OnRenderImage) rather than the whole frame at its end? */
		private bool m_grabFromRenderImage;

		/* Size of the grab; -1 for the whole width or height */
		private int m_grabWidth;
		private int m_grabHeight;

		/* The grabbed frame, while this processor still owns it */
		private Texture2D m_grabTexture;

		#endregion

		#region "Constructor"
		private RenderTargetProcessor()
		{
			m_grabState = GrabState.GS_Idle;
		}

		#endregion
		#region Public Properties

		private static RenderTargetProcessor s_this = new RenderTargetProcessor();
		public static RenderTargetProcessor Get
		{
			get
			{
				return s_this;
			}

			private set
			{
			}
		}

		public bool RenderTargetGrabComplete
		{
			get
			{
				return (m_grabState == GrabState.GS_Complete);
			}
		}

		#endregion

		#region "Public Methods"
		/* Grabs the next frame rendered: _fromRenderImage for the camera's image, else the whole frame at its end; -1 for the full width or height */
		public void StartRenderTargetGrab(bool _fromRenderImage, int _width, int _height)
		{
			m_grabFromRenderImage = _fromRenderImage;
			m_grabWidth = _width;
			m_grabHeight = _height;
			m_grabState = GrabState.GS_Waiting;
		}

		/* From OnRenderImage: grabs the camera's image if asked to, and passes it on */
		public void CheckForRenderTargetGrab(RenderTexture _source, RenderTexture _destination)
		{
			if ((m_grabState == GrabState.GS_Waiting) && m_grabFromRenderImage)
			{
				RenderTexture previous = RenderTexture.active;
				RenderTexture.active = _source;
				Grab(_source.width, _source.height);
				RenderTexture.active = previous;
			}

			Graphics.Blit(_source, _destination);
		}

		/* From the end of the frame: grabs the frame if asked to */
		public void CheckForRenderTargetGrabEndOfFrame()
		{
			if ((m_grabState == GrabState.GS_Waiting) && (m_grabFromRenderImage == false))
			{
				Grab(Screen.width, Screen.height);
			}
		}

		/* The grabbed frame; with _takeOwnership the caller keeps it (and destroys it), and the next grab makes a new one */
		public Texture2D GetRenderTargetGrabTexture(bool _takeOwnership)
		{
			Texture2D texture = m_grabTexture;
			if (_takeOwnership)
			{
				m_grabTexture = null;
			}
			return texture;
		}

		/* Saves the picture to the photo album, as a PNG file */
		public void SavePicture(Texture2D _picture)
		{
			if (_picture == null)
			{
				Debug.LogWarning("RenderTargetProcessor: no picture to save");
				return;
			}

			byte[] png = _picture.EncodeToPNG();
			SystemInformation.GetJavaCameraObject.Call("SavePhoto", new object[] { png });
		}

		#endregion

		#region "Private Methods"
		/* Reads the active render target into the grab texture */
		private void Grab(int _fullWidth, int _fullHeight)
		{
			int width = (m_grabWidth < 0) ? _fullWidth : Mathf.Min(m_grabWidth, _fullWidth);
			int height = (m_grabHeight < 0) ? _fullHeight : Mathf.Min(m_grabHeight, _fullHeight);

			if ((m_grabTexture != null) && ((m_grabTexture.width != width) || (m_grabTexture.height != height)))
			{
				Object.Destroy(m_grabTexture);
				m_grabTexture = null;
			}
			if (m_grabTexture == null)
			{
				m_grabTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
			}

			m_grabTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			m_grabTexture.Apply();
			m_grabState = GrabState.GS_Complete;
		}

		#endregion
	}
}
