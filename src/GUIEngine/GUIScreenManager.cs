using System.Collections.Generic;

namespace GUIEngine
{
	/// The stack of screens. The top screen is the active one: it alone gets input. A screen shown as a popup
	/// keeps the screen below it visible. Screens that leave go outbound while the new ones come inbound;
	/// input is inhibited until the new active screen is shown.
	public class GUIScreenManager
	{
		private Dictionary<string, GUIScreen> m_screens = new Dictionary<string, GUIScreen>();
		private List<GUIScreen> m_stack = new List<GUIScreen>();
		private List<bool> m_popups = new List<bool>();

		// screens going outbound that are no longer in the visible part of the stack
		private List<GUIScreen> m_leavingBelow = new List<GUIScreen>();
		private List<GUIScreen> m_leavingAbove = new List<GUIScreen>();

		private GUIInputContext m_nullInputContext = new GUIInputContext();

		public GUIScreenManager()
		{
		}

		/// Input is held back from the screens (set during transitions, and by screens while they animate).
		public bool InhibitInput { get; set; }

		public bool InputAllowed
		{
			get { return !InhibitInput; }
		}

		public GUIScreen ActiveScreen
		{
			get { return m_stack.Count > 0 ? m_stack[m_stack.Count - 1] : null; }
		}

		public GUIScreen RootScreen
		{
			get { return m_stack.Count > 0 ? m_stack[0] : null; }
		}

		#region Screens
		public void AddScreen(GUIScreen _screen)
		{
			m_screens[_screen.Name] = _screen;
			_screen.ScreenManager = this;
		}

		public GUIScreen GetScreen(string _name)
		{
			GUIScreen screen;
			if (_name != null && m_screens.TryGetValue(_name, out screen))
			{
				return screen;
			}
			return null;
		}

		/// Empties every screen, so that each is built again when next shown (after a language change).
		public void FlushScreens()
		{
			foreach (GUIScreen screen in m_screens.Values)
			{
				screen.Clear();
			}
		}
		#endregion

		#region Stack
		/// Pushes a screen on the stack.
		public void ShowScreen(GUIScreen _screen)
		{
			_screen = Substitute(_screen);
			if (_screen == null || _screen == ActiveScreen)
			{
				return;
			}

			List<GUIScreen> visible = VisibleScreens();
			Push(_screen, false);
			Transition(visible, false, null);
		}

		/// Replaces the top of the stack with a screen.
		public void ShowScreenNoPush(GUIScreen _screen)
		{
			_screen = Substitute(_screen);
			if (_screen == null || _screen == ActiveScreen)
			{
				return;
			}

			List<GUIScreen> visible = VisibleScreens();
			Pop();
			Push(_screen, false);
			Transition(visible, true, null);
		}

		/// Makes a screen the only one on the stack.
		public void ShowScreenAsRoot(GUIScreen _screen)
		{
			_screen = Substitute(_screen);
			if (_screen == null)
			{
				return;
			}

			List<GUIScreen> visible = VisibleScreens();
			m_stack.Clear();
			m_popups.Clear();
			Push(_screen, false);
			Transition(visible, false, _screen);
		}

		public void ShowScreenAsRoot(string _name)
		{
			ShowScreenAsRoot(GetScreen(_name));
		}

		/// Pushes a screen over the active one, which stays drawn below it.
		public void ShowScreenAsPopup(GUIScreen _screen)
		{
			_screen = Substitute(_screen);
			if (_screen == null || _screen == ActiveScreen)
			{
				return;
			}

			List<GUIScreen> visible = VisibleScreens();
			Push(_screen, true);
			Transition(visible, false, null);
		}

		/// Pops the active screen, showing the one below again (the root screen stays).
		public void UnshowScreen()
		{
			if (m_stack.Count <= 1)
			{
				return;
			}

			List<GUIScreen> visible = VisibleScreens();
			Pop();
			Transition(visible, true, null);
		}

		private static GUIScreen Substitute(GUIScreen _screen)
		{
			if (_screen == null)
			{
				return null;
			}
			return _screen.SubstituteShowScreen() ?? _screen;
		}

		private void Push(GUIScreen _screen, bool _popup)
		{
			m_stack.Add(_screen);
			m_popups.Add(_popup);
		}

		private void Pop()
		{
			if (m_stack.Count > 0)
			{
				m_stack.RemoveAt(m_stack.Count - 1);
				m_popups.RemoveAt(m_popups.Count - 1);
			}
		}

		/// The active screen and, under each popup, the screen below it; bottom first.
		private List<GUIScreen> VisibleScreens()
		{
			List<GUIScreen> visible = new List<GUIScreen>();
			for (int i = m_stack.Count - 1; i >= 0; --i)
			{
				if (!visible.Contains(m_stack[i]))
				{
					visible.Insert(0, m_stack[i]);
				}
				if (!m_popups[i])
				{
					break;
				}
			}
			return visible;
		}

		/// Sends the screens no longer visible outbound and brings the newly visible ones inbound.
		private void Transition(List<GUIScreen> _wasVisible, bool _leavingAbove, GUIScreen _root)
		{
			List<GUIScreen> visible = VisibleScreens();

			foreach (GUIScreen screen in _wasVisible)
			{
				if (!visible.Contains(screen))
				{
					screen.Hide();
					if (screen.State != GUIEffectState.Hidden)
					{
						m_leavingBelow.Remove(screen);
						m_leavingAbove.Remove(screen);
						(_leavingAbove ? m_leavingAbove : m_leavingBelow).Add(screen);
					}
				}
			}

			foreach (GUIScreen screen in visible)
			{
				if (screen.State == GUIEffectState.Hidden || screen.State == GUIEffectState.Outbound)
				{
					m_leavingBelow.Remove(screen);
					m_leavingAbove.Remove(screen);
					screen.EnsureInit();
					if (screen == _root)
					{
						screen.OnInboundBeginAsRoot();
					}
					screen.Show();
				}
			}

			GUIScreen active = ActiveScreen;
			InhibitInput = active != null && active.State != GUIEffectState.Shown;
		}
		#endregion

		#region Frame
		public void Update(GUIUpdateContext _context)
		{
			// a visible screen left hidden (its Init threw during the transition) is shown now
			foreach (GUIScreen screen in VisibleScreens())
			{
				if (screen.State == GUIEffectState.Hidden)
				{
					screen.EnsureInit();
					screen.Show();
				}
			}

			foreach (GUIScreen screen in DrawnScreens())
			{
				screen.UpdateEffect(_context);
			}

			m_leavingBelow.RemoveAll(IsHidden);
			m_leavingAbove.RemoveAll(IsHidden);
		}

		public void Draw(GUIRenderContext _context)
		{
			foreach (GUIScreen screen in DrawnScreens())
			{
				if (screen.State != GUIEffectState.Hidden)
				{
					_context.Renderer.NextGroup();
					screen.Draw(_context);
				}
			}
		}

		/// Gives the active screen the frame's input (only a touchless one while input is inhibited, if it wants it).
		public void HandleInput(GUIInputContext _context)
		{
			GUIScreen screen = ActiveScreen;
			if (screen == null)
			{
				return;
			}

			if (InputAllowed)
			{
				screen.HandleInput(_context);
			}
			else if (screen.WantsNullInputs)
			{
				screen.HandleInput(m_nullInputContext);
			}
		}

		/// Leaving screens under the visible ones, the visible ones bottom first, then screens popped off the top.
		private List<GUIScreen> DrawnScreens()
		{
			List<GUIScreen> screens = new List<GUIScreen>(m_leavingBelow);
			screens.AddRange(VisibleScreens());
			screens.AddRange(m_leavingAbove);
			return screens;
		}

		private static bool IsHidden(GUIScreen _screen)
		{
			return _screen.State == GUIEffectState.Hidden;
		}
		#endregion
	}
}
