namespace GUIEngine
{
	/// Scales its owner from _from to _to when shown and back to _from when hidden.
	public class GUIScaleInOutEffect : GUIBasicEffect
	{
		public GUIScaleInOutEffect(float _from, float _to)
		{
			SetKeyScales(_from, _to);
			SetTransitionDurations(GUIAnimationEffect.DefaultTransitionDuration);
		}
	}
}
