/*
 * Slides the owner from one position to another, overshooting around the target before it settles.
 * The keys are the start, numWobbles points alternating either side of the target by half the
 * wobble vector, and the target. SubPhaseMap eases each segment out as 1 - (1 - s)², so s = 0.5
 * gives 0.75.
 */
using UnityEngine;

namespace GUIEngine
{
	public class GUIWobblySlideEffect : GUIAnimationEffect
	{
		private float DefaultWobblePhaseSize = 0.2f;
		private int DefaultNumWobbles = 1;

		public GUIWobblySlideEffect(Vector2 _from, Vector2 _to, Vector2 _wobble)
		{
			SetEffect(_from, _to, _wobble, DefaultWobblePhaseSize, DefaultNumWobbles);
		}
		public GUIWobblySlideEffect(Vector2 _from, Vector2 _to, Vector2 _wobble, float _wobblePhaseSize, int _numWobbles)
		{
			SetEffect(_from, _to, _wobble, _wobblePhaseSize, _numWobbles);
		}
		
		private void SetEffect(Vector2 _from, Vector2 _to, Vector2 _wobble, float _wobblePhaseSize, int _numWobbles)
		{
			int numKeys = _numWobbles + 2;
			Vector2[] keyTranslations = new Vector2[numKeys];
			float[] keyPhases = new float[numKeys];
			
			keyTranslations[0] = _from;
			keyPhases[0] = 0f;
			
			keyTranslations[numKeys-1] = _to;
			keyPhases[numKeys-1] = 1f;
			
			for(int i = 1; i < numKeys-1; i++)
			{
				keyTranslations[i] = (i&1) == 1 ? _to + _wobble * 0.5f : _to - _wobble * 0.5f;
				// The defaults give sub-phases {0, 0.8, 1}. A phase size of 1 or more breaks the
				// strict ordering, which leaves the effect invalid and inert. With zero wobbles
				// the loop is skipped and the slide is plain.
				keyPhases[i] = 1f - _wobblePhaseSize + ((i - 1) * _wobblePhaseSize / _numWobbles);
			}
			
			SetKeySubPhases(keyPhases);
			SetKeyTranslations(keyTranslations);
		}
		
		public override float SubPhaseMap(float _subPhase, int _keyIndex)
		{
		 	return 1f - (1f - _subPhase) * (1f - _subPhase);
		}
	}
}
