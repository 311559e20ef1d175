using GestureLib;

namespace GUIEngine
{
	/// The touch the GUI follows this frame. The gesture system hands over each touch once, when it begins;
	/// the context follows the first one (GUITouch) until it lifts: NewPress on its first frame, MoveOrHold
	/// while it stays down, Release on the frame after it lifted, then Nothing.
	public class GUIInputContext
	{
		/// Touch states under their flag names, comparable with TouchState.
		public static class GUITouchStateFlags
		{
			public const GUITouchState Ended = GUITouchState.Release;
		}

		private GUITouchState m_touchState = GUITouchState.Nothing;
		private GestureState m_touch;
		private int m_touchTicks;
		private bool m_pressClaimed;

		public GUIInputContext()
		{
			touchCollection = GestureSystem.GestureStateCollection.Empty;
		}

		public GUITouchState TouchState
		{
			get { return m_touchState; }
		}

		/// The touch followed, null when there is none.
		public GestureState GUITouch
		{
			get { return m_touch; }
		}

		/// Frames since the touch went down.
		public int GUITouchTicks
		{
			get { return m_touchTicks; }
		}

		/// The touches that began this frame.
		public GestureSystem.GestureStateCollection touchCollection;

		/// Keeps the followed touch from the gesture handlers after the GUI.
		public void CaptureTouch()
		{
			if (m_touch != null)
			{
				m_touch.Capture();
			}
		}

		/// Keeps every touch of this frame from the gesture handlers after the GUI.
		public void CaptureAllTouches()
		{
			CaptureTouch();
			foreach (GestureState gesture in touchCollection)
			{
				gesture.Capture();
			}
		}

		/// A button took this frame's new press.
		internal bool PressClaimed
		{
			get { return m_pressClaimed; }
		}

		internal void ClaimPress()
		{
			m_pressClaimed = true;
		}

		/// Moves on to this frame's touches.
		internal void Advance(GestureSystem.GestureStateCollection _newGestures)
		{
			touchCollection = _newGestures ?? GestureSystem.GestureStateCollection.Empty;
			m_pressClaimed = false;

			if (m_touch != null && m_touchState == GUITouchState.Release)
			{
				m_touch = null;
			}

			if (m_touch == null)
			{
				if (touchCollection.Count > 0)
				{
					m_touch = touchCollection[0];
					m_touchTicks = 0;
					m_touchState = GUITouchState.NewPress;
				}
				else
				{
					m_touchState = GUITouchState.Nothing;
				}
			}
			else
			{
				m_touchTicks++;
				m_touchState = m_touch.IsActive ? GUITouchState.MoveOrHold : GUITouchState.Release;
			}
		}
	}
}
