/*
 * Scales the owner in with an overshoot, by default from zero to full size. The keys are the start
 * scale, points alternating either side of the target scale by half the wobble, and the target,
 * blended linearly over 0.25 s transitions.
 */
using UnityEngine;

namespace GUIEngine
{
	public class MushroomEffect : GUIAnimationEffect
	{
		private float DefaultWobblePhaseSize = 0.2f;
		private int DefaultNumWobbles = 1;

		public MushroomEffect(Vector2 _wobble)
		{
			SetEffect(Vector2.zero, Vector2.one, _wobble, DefaultWobblePhaseSize, DefaultNumWobbles);
		}
		public MushroomEffect(Vector2 _from, Vector2 _to, Vector2 _wobble)
		{
			SetEffect(_from, _to, _wobble, DefaultWobblePhaseSize, DefaultNumWobbles);
		}
		
		private void SetEffect(Vector2 _from, Vector2 _to, Vector2 _wobble, float _wobblePhaseSize, int _numWobbles)
		{
			int numKeys = _numWobbles + 2;
			Vector2[] keyScales = new Vector2[numKeys];
			float[] keyPhases = new float[numKeys];
			
			keyScales[0] = _from;
			keyPhases[0] = 0f;
			
			keyScales[numKeys-1] = _to;
			keyPhases[numKeys-1] = 1f;
			
			for(int i = 1; i < numKeys-1; i++)
			{
				keyScales[i] = (i&1) == 1 ? _to + _wobble * 0.5f : _to - _wobble * 0.5f;
				// With the defaults, the sub-phases are {0, 0.8, 1} and the scales are {from, to +
				// wobble / 2, to}.
				keyPhases[i] = 1f - _wobblePhaseSize + ((i - 1) * _wobblePhaseSize / _numWobbles);
			}
			
			SetKeySubPhases(keyPhases);
			SetKeyScales(keyScales);
			
			SetTransitionDurations(0.25f);
		}
	}
}
