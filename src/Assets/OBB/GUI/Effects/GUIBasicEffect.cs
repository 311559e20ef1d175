/*
 * Drives the owner's translation, alpha, scale and rotation through four key slots per channel.
 * Inbound blends from slot 0 to slot 1, shown blends from slot 1 to slot 2, and outbound blends
 * from the values captured when outbound begins to slot 3. The base class advances TransitionPhase
 * and ShowPhase, and each Update passes them through the overridable phase maps before blending
 * linearly. Owner is used without a null check, so the effect must be attached before it is shown,
 * hidden or updated.
 */
using UnityEngine;

namespace GUIEngine
{
	public class GUIBasicEffect : GUIEffect
	{
		public bool UpdateTranslation;
		public bool UpdateAlpha;
		public bool UpdateScale;
		public bool UpdateRotation;

		public Vector2[] KeyTranslations;
		public Vector2[] KeyScales;
		public float[] KeyAlphas;
		public float[] KeyAngles;

		private Vector2 outboundBeginTranslation;
		private Vector2 outboundBeginScale;
		private float outboundBeginAlpha;
		private float outboundBeginAngle;

		/// <summary>
		/// When set, the owner is made visible as the inbound transition begins and hidden once the
		/// outbound transition ends.
		/// </summary>
		public bool ControlOwnerVisible = true;

		public GUIBasicEffect() : base()
		{
			UpdateTranslation = false;
			UpdateAlpha = false;
			UpdateScale = false;
			UpdateRotation = false;
		}

		public void SetKeyTranslations(params Vector2[] _keys)
		{
			// The four-slot array is allocated once and then reused, so any slot a later call does
			// not write keeps its earlier value.
			if(KeyTranslations == null)
			{
				KeyTranslations = new Vector2[4];
			}

			for(int i = 0; i < _keys.Length; ++i)
			{
				KeyTranslations[i] = _keys[i];
			}

			// With two keys, the show stage holds at the second value and the outbound stage
			// returns to the first; keys (a, b) fill the slots as a, b, b, a. With three keys, the
			// show stage holds at the second value and outbound heads for the third, which
			// overwrites the copy of the third key written to slot 2 above.
			if(_keys.Length == 2)
			{
				KeyTranslations[2] = _keys[1];
				KeyTranslations[3] = _keys[0];
			}
			else if(_keys.Length == 3)
			{
				KeyTranslations[2] = _keys[1];
				KeyTranslations[3] = _keys[2];
			}

			UpdateTranslation = true;
		}

		public void SetKeyScales(params float[] _keys)
		{
			if(KeyScales == null)
			{
				KeyScales = new Vector2[4];
			}

			for(int i = 0; i < _keys.Length; ++i)
			{
				KeyScales[i].x = KeyScales[i].y = _keys[i];
			}

			// Same slot filling as SetKeyTranslations, with each float used for both axes.
			if(_keys.Length == 2)
			{
				KeyScales[2].x = KeyScales[2].y = _keys[1];
				KeyScales[3].x = KeyScales[3].y = _keys[0];
			}
			else if(_keys.Length == 3)
			{
				KeyScales[2].x = KeyScales[2].y = _keys[1];
				KeyScales[3].x = KeyScales[3].y = _keys[2];
			}

			UpdateScale = true;
		}

		public void SetKeyScales(params Vector2[] _keys)
		{
			if(KeyScales == null)
			{
				KeyScales = new Vector2[4];
			}

			for(int i = 0; i < _keys.Length; ++i)
			{
				KeyScales[i] = _keys[i];
			}

			if(_keys.Length == 2)
			{
				KeyScales[2] = _keys[1];
				KeyScales[3] = _keys[0];
			}
			else if(_keys.Length == 3)
			{
				KeyScales[2] = _keys[1];
				KeyScales[3] = _keys[2];
			}

			UpdateScale = true;
		}

		public void SetKeyAlphas(params float[] _keys)
		{
			if(KeyAlphas == null)
			{
				KeyAlphas = new float[4];
			}

			for(int i = 0; i < _keys.Length; ++i)
			{
				KeyAlphas[i] = _keys[i];
			}

			if(_keys.Length == 2)
			{
				KeyAlphas[2] = _keys[1];
				KeyAlphas[3] = _keys[0];
			}
			else if(_keys.Length == 3)
			{
				KeyAlphas[2] = _keys[1];
				KeyAlphas[3] = _keys[2];
			}

			UpdateAlpha = true;
		}

		public void SetKeyAngles(params float[] _keys)
		{
			if(KeyAngles == null)
			{
				KeyAngles = new float[4];
			}

			for(int i = 0; i < _keys.Length; ++i)
			{
				KeyAngles[i] = _keys[i];
			}

			if(_keys.Length == 2)
			{
				KeyAngles[2] = _keys[1];
				KeyAngles[3] = _keys[0];
			}
			else if(_keys.Length == 3)
			{
				KeyAngles[2] = _keys[1];
				KeyAngles[3] = _keys[2];
			}

			UpdateRotation = true;
		}

		public virtual float InboundPhaseMap(float _phase) { return _phase; }

		public virtual float OutboundPhaseMap(float _phase) { return _phase; }

		public virtual float ShowPhaseMap(float _phase) { return _phase; }

		public override void OnInboundBegin()
		{
			if(ControlOwnerVisible)
			{
				Owner.Visible = true;
			}

			base.OnInboundBegin();
		}

		public override void OnOutboundBegin()
		{
			// Captured so the outbound blend starts from wherever the owner currently is, even if
			// the inbound transition was cut short.
			outboundBeginTranslation = Owner.Translation;
			outboundBeginScale = Owner.Scale;
			outboundBeginAlpha = Owner.Alpha;
			outboundBeginAngle = Owner.RotationAngle;

			base.OnOutboundBegin();
		}

		public override void OnOutboundEnd()
		{
			if(ControlOwnerVisible)
			{
				Owner.Visible = false;
			}

			base.OnOutboundEnd();
		}
		
		public override void Update(GUIUpdateContext _context)
		{
			switch(State)
			{
				case GUIEffectState.Inbound:
				{
					// A zero or Forever duration skips blending here; the base class jumps a
					// zero-length transition straight to phase 1.
					if(InboundDuration != 0f && InboundDuration != GUIEffect.Forever)
					{
						float delta = InboundPhaseMap(TransitionPhase);
						
						if(UpdateTranslation)
						{
							Owner.Translation = KeyTranslations[0] * (1f - delta) + KeyTranslations[1] * delta;
						}
						
						if(UpdateAlpha)
						{
							Owner.Alpha = KeyAlphas[0] * (1f - delta) + KeyAlphas[1] * delta;
						}
						
						if(UpdateScale)
						{
							Owner.Scale = KeyScales[0] * (1f - delta) + KeyScales[1] * delta;
						}
						
						if(UpdateRotation)
						{
							Owner.RotationAngle = KeyAngles[0] * (1f - delta) + KeyAngles[1] * delta;
						}
					}
					break;
				}
				
				case GUIEffectState.Outbound:
				{
					if(OutboundDuration != 0f && OutboundDuration != GUIEffect.Forever)
					{	
						// TransitionPhase falls toward 0, so delta weights the captured start. At
						// phase 1, as when leaving Shown, the owner keeps its captured values; at
						// 0 it reaches slot 3.
						float delta = OutboundPhaseMap(TransitionPhase);
						
						if(UpdateTranslation)
						{
							Owner.Translation = outboundBeginTranslation * (delta) + KeyTranslations[3] * (1f - delta);
						}
						
						if(UpdateAlpha)
						{
							Owner.Alpha = outboundBeginAlpha * (delta) + KeyAlphas[3] * (1f - delta);
						}
						
						if(UpdateScale)
						{
							Owner.Scale = outboundBeginScale * (delta) + KeyScales[3] * (1f - delta);
						}
						
						if(UpdateRotation)
						{
							Owner.RotationAngle = outboundBeginAngle * (delta) + KeyAngles[3] * (1f - delta);
						}
					}
					break;
				}
				
				case GUIEffectState.Shown:
				{
					if(ShowDuration != 0f)
					{
						// Blends only when the show stage moves. A finite duration ramps ShowPhase
						// from 0 to 1, and Forever with a cycle time swings it between 0 and 1.
						// Forever without a cycle leaves the owner as the inbound transition left
						// it.
						if(ShowDuration != GUIEffect.Forever || ShowCycleTime != 0f)
						{
							float delta = ShowPhaseMap(ShowPhase);
							
							if(UpdateTranslation)
							{
								Owner.Translation = KeyTranslations[1] * (1f - delta) + KeyTranslations[2] * delta;
							}
							
							if(UpdateAlpha)
							{
								Owner.Alpha = KeyAlphas[1] * (1f - delta) + KeyAlphas[2] * delta;
							}
							
							if(UpdateScale)
							{
								Owner.Scale = KeyScales[1] * (1f - delta) + KeyScales[2] * delta;
							}
							
							if(UpdateRotation)
							{
								Owner.RotationAngle = KeyAngles[1] * (1f - delta) + KeyAngles[2] * delta;
							}
						}
					}
					
					break;
				}
			}	
			
			base.Update(_context);
		}
		
	}
	
}
