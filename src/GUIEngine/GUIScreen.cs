using UnityEngine;

namespace GUIEngine
{
	/// A screen: a Root container over the GUI's bounds, shown and hidden by the GUIScreenManager through the
	/// GUIEffect states (Hidden, Inbound over InboundDuration, Shown, Outbound over OutboundDuration).
	/// Init() runs on the first show (and on the next show after Clear()).
	public class GUIScreen : GUIEffect
	{
		private const float DefaultTransitionDuration = 0.5f;

		private string m_name;
		private GUIRectangle m_bounds;
		private GUIContainer m_root;
		private GUIScreenManager m_screenManager;
		private bool m_initialised;

		public GUIScreen(string _name, GUIRectangle _bounds)
		{
			m_name = _name;
			m_bounds = _bounds;
			m_root = new GUIContainer(_bounds);
			screenSpecial = this;
			SetTransitionDurations(DefaultTransitionDuration);
		}

		public string Name
		{
			get { return m_name; }
		}

		public GUIContainer Root
		{
			get { return m_root; }
			set { m_root = value; }
		}

		public GUIScreenManager ScreenManager
		{
			get { return m_screenManager; }
			internal set { m_screenManager = value; }
		}

		/// The screen gets HandleInput calls (with no touch) even while input is inhibited.
		public bool WantsNullInputs { get; set; }

		/// Adds an object to the root with its top left at _position.
		public void Add(GUIObject _object, Vector2 _position)
		{
			m_root.Add(_object, _position);
		}

		public void Remove(GUIObject _object)
		{
			if (_object != null && _object.Parent != null)
			{
				_object.Parent.Remove(_object);
			}
		}

		/// Builds the screen; called on the first show.
		public virtual void Init()
		{
		}

		/// Empties the screen so that it is built again (Init) on its next show.
		public virtual void Clear()
		{
			m_root = new GUIContainer(m_bounds);
			m_initialised = false;
		}

		internal void EnsureInit()
		{
			if (!m_initialised)
			{
				m_initialised = true;
				Init();
			}
		}

		/// Called before OnInboundBegin when the screen is shown as the root of the stack.
		public virtual void OnInboundBeginAsRoot()
		{
		}

		/// The screen to show when this one is asked for (e.g. an upsell in trial mode).
		public virtual GUIScreen SubstituteShowScreen()
		{
			return this;
		}

		public override void Update(GUIUpdateContext _context)
		{
			m_root.Update(_context);
		}

		public virtual void Draw(GUIRenderContext _context)
		{
			m_root.Draw(_context);
		}

		public virtual void HandleInput(GUIInputContext _context)
		{
			m_root.HandleInput(_context);
		}
	}
}
