using UnityEngine;

namespace GUIEngine
{
	/// A container that fades in over FadeIn seconds, lives, fades out over FadeOut seconds and removes itself
	/// (Die) when its Age reaches LifeTime; LifeTime includes the fades. A banner lives forever by default.
	/// Cutting LifeTime below the Age starts the fade out at once. With KeepOnTouch a touch held on the
	/// banner keeps it from ageing past its live part.
	public class GUIBanner : GUIContainer
	{
		private float m_age;
		private float m_lifeTime = GUIEffect.Forever;
		private float m_fadeIn = 0.5f;
		private float m_fadeOut = 0.5f;
		private bool m_keepOnTouch;

		private bool m_fadingOut;
		private float m_fadeOutStart;
		private bool m_touched;

		public GUIBanner()
		{
		}

		public GUIBanner(GUIImage _background, GUIText _legend)
			: base(_background, _legend)
		{
		}

		public float Age
		{
			get { return m_age; }
			set { m_age = value; }
		}

		public float LifeTime
		{
			get { return m_lifeTime; }
			set { m_lifeTime = value; }
		}

		public float FadeIn
		{
			get { return m_fadeIn; }
			set { m_fadeIn = value; }
		}

		public float FadeOut
		{
			get { return m_fadeOut; }
			set { m_fadeOut = value; }
		}

		public bool KeepOnTouch
		{
			get { return m_keepOnTouch; }
			set { m_keepOnTouch = value; }
		}

		/// The legend's text.
		public string Text
		{
			get { return Legend != null ? Legend.Text : null; }
			set
			{
				if (Legend != null)
				{
					Legend.Text = value;
				}
			}
		}

		public override void Update(GUIUpdateContext _context)
		{
			bool holding = m_keepOnTouch && m_touched && !m_fadingOut && m_age >= m_fadeIn;
			m_touched = false;
			if (!holding)
			{
				m_age += _context.FrameTime;
			}

			if (!m_fadingOut && m_age >= m_lifeTime - m_fadeOut)
			{
				m_fadingOut = true;
				// when the life was cut short below the age, the fade out starts now
				m_fadeOutStart = m_age > m_lifeTime ? m_age : m_lifeTime - m_fadeOut;
			}

			if (m_fadingOut && m_age - m_fadeOutStart >= m_fadeOut)
			{
				Die();
				return;
			}

			// the banner's fade writes Alpha first: effects that run after it may override it
			if (m_fadingOut)
			{
				Alpha = m_fadeOut > 0.0f ? Mathf.Clamp01(1.0f - (m_age - m_fadeOutStart) / m_fadeOut) : 0.0f;
			}
			else if (m_age < 0.0f)
			{
				Alpha = 0.0f;
			}
			else if (m_age < m_fadeIn)
			{
				Alpha = m_age / m_fadeIn;
			}
			else
			{
				Alpha = 1.0f;
			}

			base.Update(_context);
		}

		public override void HandleInput(GUIInputContext _context)
		{
			if (m_keepOnTouch && _context.TouchState != GUITouchState.Nothing && _context.GUITouch != null && InputRect.Contains(_context.GUITouch.UnfilteredTouchPosition))
			{
				m_touched = true;
			}
			base.HandleInput(_context);
		}
	}
}
