using System;

namespace GUIEngine
{
	/// A container that turns a touch begun inside its InputRect into events: ButtonHeld when the touch goes
	/// down on it (or comes back onto it), ButtonUnheld when it leaves or lifts, ButtonReleased when it lifts
	/// inside. The button takes (captures) the touch; an inactive button is drawn faded and takes no touches.
	public class GUIButton : GUIContainer
	{
		public class ButtonEventArgs : EventArgs
		{
		}

		public delegate void ButtonEventHandler(object _sender, ButtonEventArgs _args);

		public event ButtonEventHandler ButtonHeld;
		public event ButtonEventHandler ButtonUnheld;
		public event ButtonEventHandler ButtonReleased;

		private bool m_active = true;

		public GUIButton()
		{
		}

		public GUIButton(GUIImage _background)
		{
			Background = _background;
		}

		public GUIButton(GUIImage _background, GUIText _legend)
			: base(_background, _legend)
		{
		}

		/// The touch that went down on the button is still on it.
		public bool Held { get; protected set; }

		/// A touch went down on the button and has not lifted yet.
		public bool Pressed { get; protected set; }

		/// The touch lifted on the button this frame.
		public bool Released { get; protected set; }

		/// How many times the button was pressed.
		public int PressCount { get; protected set; }

		public bool Active
		{
			get { return m_active; }
			set
			{
				m_active = value;
				if (!m_active)
				{
					CancelPress();
				}
			}
		}

		public void Activate()
		{
			Active = true;
		}

		public void Deactivate()
		{
			Active = false;
		}

		/// Attaches the current Background again after it was swapped.
		public void SetBackground()
		{
			Background = Background;
		}

		/// Fires ButtonReleased as a touch lifted on the button would (the back key uses it).
		public void FakeReleased()
		{
			if (m_active)
			{
				Fire(ButtonReleased);
			}
		}

		internal override float DrawAlphaFactor
		{
			get { return m_active ? 1.0f : 0.5f; }
		}

		public override void HandleInput(GUIInputContext _context)
		{
			base.HandleInput(_context);

			Released = false;
			if (!m_active || !Interactive)
			{
				CancelPress();
				return;
			}

			switch (_context.TouchState)
			{
				case GUITouchState.NewPress:
				{
					if (!_context.PressClaimed && InputRect.Contains(_context.GUITouch.UnfilteredTouchPosition))
					{
						_context.ClaimPress();
						_context.CaptureTouch();
						Pressed = true;
						Held = true;
						PressCount++;
						Fire(ButtonHeld);
					}
					break;
				}
				case GUITouchState.MoveOrHold:
				{
					if (Pressed)
					{
						bool inside = InputRect.Contains(_context.GUITouch.UnfilteredTouchPosition);
						if (inside != Held)
						{
							Held = inside;
							Fire(inside ? ButtonHeld : ButtonUnheld);
						}
					}
					break;
				}
				case GUITouchState.Release:
				{
					if (Pressed)
					{
						bool inside = InputRect.Contains(_context.GUITouch.UnfilteredTouchPosition);
						bool wasHeld = Held;
						Pressed = false;
						Held = false;
						if (wasHeld)
						{
							Fire(ButtonUnheld);
						}
						if (inside)
						{
							Released = true;
							Fire(ButtonReleased);
						}
					}
					break;
				}
				default:
				{
					CancelPress();
					break;
				}
			}
		}

		private void CancelPress()
		{
			if (Pressed)
			{
				Pressed = false;
				if (Held)
				{
					Held = false;
					Fire(ButtonUnheld);
				}
			}
		}

		private void Fire(ButtonEventHandler _handler)
		{
			if (_handler != null)
			{
				_handler(this, new ButtonEventArgs());
			}
		}
	}
}
