using GameCodeShared;
using GUIEngine;

/// <summary>
/// A grab ring, shown beside the cat (left, right or above it) for its time to collect. A trick that
/// takes the cat there grabs it: a short while after the trick starts, it gives its gold and time.
/// </summary>
public class TricksGrabbable
{
	private TricksGrabbableData m_data;
	private float m_timeLeft;
	private float m_collectDelay = -1.0f;
	private GUIBanner m_ring;

	public System.Action<uint, float> BonusDelegate { get; set; }

	public static TricksGrabbable Create(TricksGrabbableData _data)
	{
		if (_data == null)
		{
			return null;
		}

		TricksGrabbable grabbable = new TricksGrabbable();
		grabbable.m_data = _data;
		grabbable.m_timeLeft = _data.TimeToCollect;
		return grabbable;
	}

	public void Show()
	{
		GUILocation location = GUILocation.Top;
		if (m_data.Location != TricksGrabbableData.GrabLocation.Up)
		{
			location = (m_data.Location == TricksGrabbableData.GrabLocation.Left) ? GUILocation.CentreLeft : GUILocation.CentreRight;
		}
		m_ring = new GUIBanner();
		m_ring.Layout.Add(new GUIImage(Rendering.ResTexture2D.Get("GUI_Coins")), GUILocation.Centre);
		FrontEnd.GUI.Add(m_ring, location);
	}

	public void Hide()
	{
		if (m_ring != null)
		{
			m_ring.LifeTime = m_ring.FadeOut = 0.0f;
			m_ring = null;
		}
	}

	/// <summary>
	/// Counts down to the collection, or else to the ring going; false once it is collected or gone.
	/// </summary>
	public bool Advance(float _time)
	{
		if (m_collectDelay >= 0.0f)
		{
			m_collectDelay -= _time;
			if (m_collectDelay < 0.0f)
			{
				Hide();
				BonusDelegate(m_data.GoldBonus, m_data.TimeBonus);
				return false;
			}
			return true;
		}

		m_timeLeft -= _time;
		if (m_timeLeft <= 0.0f)
		{
			Hide();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Whether the trick takes the cat to the ring: a roll or a spin jump to its side, a jump above it.
	/// </summary>
	public bool TrickWillGrab(TrickID _trick)
	{
		switch (m_data.Location)
		{
			case TricksGrabbableData.GrabLocation.Left:
				return _trick == TrickID.RollOverLeft || _trick == TrickID.SpinJumpLeft;
			case TricksGrabbableData.GrabLocation.Right:
				return _trick == TrickID.RollOverRight || _trick == TrickID.SpinJumpRight;
			case TricksGrabbableData.GrabLocation.Up:
				return _trick == TrickID.Jump || _trick == TrickID.HighJump || _trick == TrickID.SittingJump ||
					_trick == TrickID.Backflip || Trick.GetLogicalTrickID(_trick) == TrickID.SpinJump;
		}
		return false;
	}

	public void PrepareToCollect(float _delay)
	{
		if (m_collectDelay < 0.0f)
		{
			m_collectDelay = _delay;
		}
	}
}
