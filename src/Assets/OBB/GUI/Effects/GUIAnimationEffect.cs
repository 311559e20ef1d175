/*
 * Plays a keyframed animation on the owning GUI object. A strictly increasing list of sub-phases
 * from 0 to 1 marks the keys, and the per-channel key arrays give the translation, scale, alpha or
 * rotation at each key. Each Update reads TransitionPhase while inbound or outbound, or ShowPhase
 * while shown. It finds the segment holding that phase, passes the local fraction through
 * SubPhaseMap, and blends the two neighbouring keys of every channel that has been set. Every key
 * array needs at least NumKeys entries.
 */
using UnityEngine;

namespace GUIEngine
{
	public class GUIAnimationEffect : GUIEffect
	{

        public const float DefaultTransitionDuration = 0.5f;

		public int NumKeys { get; protected set; }
		public float [] KeySubPhases { get; protected set; }
		public Vector2[] KeyTranslations { get; protected set; }
		public Vector2[] KeyScales { get; protected set; }
		public float[] KeyAlphas { get; protected set; }
		public float[] KeyAngles { get; protected set; }
		
		/// <summary>
		/// Segment start cached between frames. Update walks it forward or back from its last value
		/// instead of searching from zero. It never goes past NumKeys - 2, so KeyIndex + 1 is
		/// always a valid key.
		/// </summary>
		private int KeyIndex;	
		private bool Valid;
		
		private bool UpdateTranslation;
		private bool UpdateAlpha;
		private bool UpdateScale;
		private bool UpdateRotation;
		
		private bool AnimateWhenInbound;
		private bool AnimateWhenOutbound;
		private bool AnimateWhenShown;

		public GUIAnimationEffect() : base()
		{
			// Without key sub-phases, Valid stays false, so Update leaves the owner untouched
			// until SetKeySubPhases is called.
			NumKeys = 0;
			Valid = false;
			SetTransitionDurations(DefaultTransitionDuration);
			// By default only the transitions animate. While shown, the owner keeps the values the
			// inbound transition ended on.
			AnimateWhen(new GUIEffectState[] { GUIEffectState.Inbound, GUIEffectState.Outbound });
		}
		
		public GUIAnimationEffect(params float[] _keySubPhases) : base()
		{
			SetKeySubPhases(_keySubPhases);
			SetTransitionDurations(DefaultTransitionDuration);
			AnimateWhen(new GUIEffectState[] { GUIEffectState.Inbound, GUIEffectState.Outbound });
		}

		public void SetKeySubPhases(params float[] _keySubPhases)
		{
			KeySubPhases = _keySubPhases;
			NumKeys = _keySubPhases.Length;
			Valid = validSubPhases();
		}

		public void AnimateWhen(params GUIEffectState[] _when)
		{
			AnimateWhenInbound = AnimateWhenOutbound = AnimateWhenShown = false;
			for(int i = 0; i < _when.Length; i++)
			{
				switch (_when[i])
				{
				case GUIEffectState.Inbound:
					AnimateWhenInbound = true;
					break;
				case GUIEffectState.Outbound:
					AnimateWhenOutbound = true;
					break;
				case GUIEffectState.Shown:
					AnimateWhenShown = true;
					break;
				default:
					break;
				}
			}
		}
		
		public void SetKeyTranslations(params Vector2[] _keys)
		{
			KeyTranslations = _keys;
			UpdateTranslation = true;
		}
		
		public void SetKeyScales(params Vector2[] _keys)
		{
			KeyScales = _keys;
			UpdateScale = true;
		}
		
		public void SetKeyScales(params float[] _keys)
		{
			// Sized from NumKeys, so SetKeySubPhases must be called first. Each float is used for
			// both axes.
			KeyScales = new Vector2[NumKeys];
			for(int i = 0; i < NumKeys; ++i)
			{
				KeyScales[i].x = KeyScales[i].y = _keys[i];
			}
			UpdateScale = true;
		}
		
		public void SetKeyAlphas(params float[] _keys)
		{
			KeyAlphas = _keys;
			UpdateAlpha = true;
		}
		
		public void SetKeyAngles(params float[] _keys)
		{
			KeyAngles = _keys;
			UpdateRotation = true;
		}

		public virtual float SubPhaseMap(float _subPhase, int _keyIndex) { return _subPhase; }
		
		/// <summary>
		/// Any positive direction shows; zero or a negative direction hides.
		/// </summary>
		public void Run(int direction)
		{
			if(direction > 0)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		/// <summary>
		/// Unlike Run, this forces a restart: showing starts from phase 0, and hiding starts from
		/// the fully shown state.
		/// </summary>
		public void Rerun(int direction)
		{
			if (direction > 0) 
			{
				Reshow();
			}
			else 
			{
				Rehide();
			}
		}

		private bool validSubPhases()
		{
			// Valid only with at least two keys, the first at 0, the last at 1, and each strictly
			// above the one before. {0, 0.5, 0.5, 1} fails because a zero-width segment would
			// divide by zero below.
			bool valid = (NumKeys >= 2) && (KeySubPhases[0] == 0f) && (KeySubPhases[NumKeys - 1] == 1f);	
			for(int i = 0; i < NumKeys - 1; ++i)
			{
				if(KeySubPhases[i] >= KeySubPhases[i+1])
				{
					valid = false;
				}
			}
			return valid;
		}

		public override void Update(GUIUpdateContext _context)
		{
			bool animate = false;		
			float phase = 0f;		
			switch(State)
			{		
				case GUIEffectState.Inbound:
					animate = AnimateWhenInbound;
					phase = TransitionPhase;

					break;
				
				case GUIEffectState.Outbound:
					animate = AnimateWhenOutbound;
					phase = TransitionPhase;
					break;
				
				case GUIEffectState.Shown:
					animate = AnimateWhenShown;
					phase = ShowPhase;
					break;
			}		
			
			if(Valid && animate && Owner != null)
			{
				// Example with sub-phases {0, 0.5, 1} and phase 0.75: KeyIndex moves from 0 to 1,
				// and the local fraction is (0.75 - 0.5) / (1 - 0.5) = 0.5. While outbound the
				// phase falls from 1 to 0, so the keys play in reverse.
				while(KeyIndex < NumKeys - 2 && phase > KeySubPhases[KeyIndex + 1])
				{
					KeyIndex++;
				}
				while(KeyIndex > 0 && phase < KeySubPhases[KeyIndex])
				{
					KeyIndex--;
				}
				phase = (phase - KeySubPhases[KeyIndex]) / (KeySubPhases[KeyIndex+1] - KeySubPhases[KeyIndex]); 
				phase = SubPhaseMap(phase, KeyIndex);
				
				if(UpdateTranslation)
				{
					Owner.Translation = KeyTranslations[KeyIndex] * (1f - phase) + KeyTranslations[KeyIndex+1] * phase;
				}
				
				if(UpdateAlpha)
				{
					Owner.Alpha = KeyAlphas[KeyIndex] * (1f - phase) + KeyAlphas[KeyIndex+1] * phase;
				}
				
				if(UpdateScale)
				{
					Owner.Scale = KeyScales[KeyIndex] * (1f - phase) + KeyScales[KeyIndex+1] * phase;
				}
				
				if(UpdateRotation)
				{
					Owner.RotationAngle = KeyAngles[KeyIndex] * (1f - phase) + KeyAngles[KeyIndex+1] * phase;
				}
			}
			
			base.Update(_context);
		}

	}
	
}
