using System;
using UnityEngine;

namespace GUIEngine
{
	/// A value from 0 to 1 picked by touching or dragging along a Track, or from the Marker, which sits at the value.
	public class GUISlider : GUIContainer
	{
		public event EventHandler ValueChanged;

		private float m_currentVal;
		private float m_snap;
		private GUIImage m_track;
		private GUIImage m_marker;
		private bool m_dragging;

		public GUISlider()
		{
			TextPadding = Vector2.zero;
		}

		/// The step the value moves in (0 for none).
		public float Snap
		{
			get { return m_snap; }
			set { m_snap = value; }
		}

		public float CurrentVal
		{
			get { return m_currentVal; }
			set { m_currentVal = SnapValue(value); }
		}

		public GUIImage Track
		{
			get { return m_track; }
			set
			{
				Remove(m_track);
				m_track = value;
				if (m_track != null)
				{
					Layout.Add(m_track, GUILocation.Centre);
					Children.Remove(m_track);
					Children.Insert(0, m_track);
				}
			}
		}

		public GUIImage Marker
		{
			get { return m_marker; }
			set
			{
				Remove(m_marker);
				m_marker = value;
				if (m_marker != null)
				{
					Add(m_marker, Vector2.zero);
				}
			}
		}

		private float SnapValue(float _value)
		{
			_value = Mathf.Clamp01(_value);
			if (m_snap > 0.0f)
			{
				_value = Mathf.Clamp01(Mathf.RoundToInt(_value / m_snap) * m_snap);
			}
			return _value;
		}

		public override void Draw(GUIRenderContext _context)
		{
			if (m_marker != null)
			{
				Vector2 size = Size;
				Vector2 markerSize = m_marker.Size;
				m_marker.AOffset = new Vector2(m_currentVal * size.x - markerSize.x * 0.5f, (size.y - markerSize.y) * 0.5f);
			}
			base.Draw(_context);
		}

		public override void HandleInput(GUIInputContext _context)
		{
			switch (_context.TouchState)
			{
				case GUITouchState.NewPress:
				{
					Vector2 touch = _context.GUITouch.UnfilteredTouchPosition;
					if (!_context.PressClaimed && (InputRect.Contains(touch) || (m_marker != null && m_marker.InputRect.Contains(touch))))
					{
						_context.ClaimPress();
						_context.CaptureTouch();
						m_dragging = true;
						SetFromTouch(touch.x);
					}
					break;
				}
				case GUITouchState.MoveOrHold:
				{
					if (m_dragging)
					{
						SetFromTouch(_context.GUITouch.UnfilteredTouchPosition.x);
					}
					break;
				}
				default:
				{
					m_dragging = false;
					break;
				}
			}
		}

		private void SetFromTouch(float _x)
		{
			GUIRectangle rect = DrawRect;
			if (rect.Width <= 0.0f)
			{
				return;
			}

			float value = SnapValue((_x - rect.X) / rect.Width);
			if (value != m_currentVal)
			{
				m_currentVal = value;
				if (ValueChanged != null)
				{
					ValueChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
