using GestureLib;
using UnityEngine;

namespace GUIEngine
{
	/// Runs the GUI: input from the gesture system, the screens' updates, and the frame's drawing through the GUIRenderer.
	public class GUIManager
	{
		/// A picture drawn over the whole GUI, behind every screen.
		public static Texture2D Backdrop;

		private GUIRenderer m_renderer;
		private GUIScreenManager m_screenManager;
		private GUIInputContext m_inputContext;
		private GUIUpdateContext m_updateContext;
		private GUIRenderContext m_renderContext;

		public GUIManager(GUIRenderer _renderer)
		{
			m_renderer = _renderer;
		}

		public GUIScreenManager ScreenManager
		{
			get { return m_screenManager; }
		}

		public GUIInputContext InputContext
		{
			get { return m_inputContext; }
		}

		public void Initialize()
		{
			m_screenManager = new GUIScreenManager();
			m_inputContext = new GUIInputContext();
			m_updateContext = new GUIUpdateContext();
			m_renderContext = new GUIRenderContext(m_renderer);
		}

		public void Update(float _frameTime)
		{
			m_updateContext.FrameTime = _frameTime;
			m_screenManager.Update(m_updateContext);
		}

		public void Draw(float _frameTime)
		{
			m_renderer.Begin();
			if (Backdrop != null)
			{
				m_renderer.DrawImage(Backdrop, new GUIRectangle(0, 0, Backdrop.width, Backdrop.height), m_renderer.Bounds, 0.0f, Color.white, (int)GUILayer.Bottom, (int)GUIDefault.SortKey.Background);
			}
			m_screenManager.Draw(m_renderContext);
			m_renderer.End();
		}

		/// Follows this frame's touches and gives them to the active screen. While the game is paused the GUI
		/// keeps every touch from the game's other gesture handlers.
		public void HandleInput(GestureSystem.GestureStateCollection _gestures, bool _paused)
		{
			m_inputContext.Advance(_gestures);
			m_screenManager.HandleInput(m_inputContext);
			if (_paused)
			{
				m_inputContext.CaptureAllTouches();
			}
		}
	}
}
