namespace GUIEngine
{
	/// Fades its owner's Alpha in (from -> to) when shown and back out (to -> from) when hidden;
	/// while hidden it keeps the owner at the hidden alpha.
	public class GUIFadeInOutEffect : GUIBasicEffect
	{
		public GUIFadeInOutEffect()
			: this(0.0f, 1.0f)
		{
		}

		public GUIFadeInOutEffect(float _from, float _to)
		{
			SetKeyAlphas(_from, _to);
			SetTransitionDurations(GUIAnimationEffect.DefaultTransitionDuration);
		}

		public override void Update(GUIUpdateContext _context)
		{
			if (State == GUIEffectState.Hidden && Owner != null)
			{
				Owner.Alpha = KeyAlphas[3];
			}
			base.Update(_context);
		}
	}
}
