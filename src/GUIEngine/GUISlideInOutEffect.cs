using UnityEngine;

namespace GUIEngine
{
	/// Slides its owner in from an offset of (x, y) to its place when shown and back out to the offset when hidden.
	public class GUISlideInOutEffect : GUIBasicEffect
	{
		public GUISlideInOutEffect(float _x, float _y)
		{
			SetKeyTranslations(new Vector2(_x, _y), Vector2.zero);
			SetTransitionDurations(GUIAnimationEffect.DefaultTransitionDuration);
		}
	}
}
