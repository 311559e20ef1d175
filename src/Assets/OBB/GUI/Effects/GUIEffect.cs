/*
 * Base state machine for GUI effects, cycling Hidden, Inbound, Shown, Outbound and back to Hidden.
 * Show and Hide only change State and fire the begin hooks. Each UpdateEffect call advances
 * TransitionPhase (up to 1 while inbound, down to 0 while outbound) or ShowPhase by the context's
 * FrameTime. It then calls the virtual Update so subclasses can apply the phases, and moves to the
 * next state when a phase reaches its end.
 */
using System;

namespace GUIEngine
{
	public abstract class GUIEffect
	{
		/// <summary>
		/// Sentinel duration. A show stage of Forever never expires on its own, and a transition of
		/// Forever advances by almost nothing per frame.
		/// </summary>
		public static float Forever { get { return 1e38f; } private set {} } 
		public GUIObject Owner { get; protected internal set; }
		public GUIEffectState State { get; protected internal set; }
		public float InboundDelay { get; protected internal set; }
		public float InboundDuration { get; protected internal set; }
		public float OutboundDelay { get; protected internal set; }
		public float OutboundDuration { get; protected internal set; }
		public float ShowDuration { get; protected internal set; }
		public float ShowCycleTime { get; protected internal set; }
		public float ShowElapsedTime { get; protected internal set; }			
		public float TransitionPhase { get; protected internal set; }
		public float ShowPhase { get; protected internal set; }

		public bool RemoveFromOwnerOnDone;
		public bool RemoveFromOwnerOnShown;
		protected GUIScreen screenSpecial;

		/// <summary>
		/// Counts up toward InboundDelay or OutboundDelay before a transition starts advancing. The
		/// begin hooks reset it, so overrides of those hooks must call the base.
		/// </summary>
		private float delayTimer;
		
		protected GUIEffect()
		{
			InboundDelay = 0f;
			InboundDuration = 0f;	

			OutboundDelay = 0f;
			OutboundDuration = 0f;	
			
			ShowDuration = Forever;
			ShowCycleTime = 0f;	
			ShowElapsedTime = 0f;

			delayTimer = 0f;
			
			Owner = null;
			screenSpecial = null;

			State = GUIEffectState.Hidden;
			TransitionPhase = 0f;
			ShowPhase = 0f;
		}
		
		public void SetTransitionDurations(float _inboundSeconds, float _outboundSeconds)
		{
			SetDurations(_inboundSeconds, Forever, _outboundSeconds);
		}
		
		public void SetTransitionDurations(float _seconds)
		{
			SetDurations(_seconds, Forever, _seconds);
		}

		public void SetDurations(float _inboundSeconds, float _showSeconds, float _outboundSeconds)
		{
			InboundDuration = _inboundSeconds;
			ShowDuration = _showSeconds;
			OutboundDuration = _outboundSeconds;
		}
		
		public void SetDelays(float _inboundDelaySeconds, float _outboundDelaySeconds)
		{
			InboundDelay = _inboundDelaySeconds;
			OutboundDelay = _outboundDelaySeconds;
		}
		
		public void SetDelays(float _delaySeconds)
		{
			SetDelays(_delaySeconds, _delaySeconds);
		}

		public void SetCycleTime(float _seconds)
		{ 
			ShowCycleTime = _seconds;
		}
		
		public virtual void OnInboundBegin()
		{
			delayTimer = 0f;
		}
		
		public virtual void OnInboundEnd() { }
		
		public virtual void OnShowExpired() { }
		
		public virtual void OnOutboundBegin()
		{
			delayTimer = 0f;
		}		
		
		public virtual void OnOutboundEnd() { }
		
		public virtual void Update(GUIUpdateContext _context) { }

		public void Show(bool _show)
		{
			if (_show) 
			{
				Show ();
			}
			else
			{
				Hide ();
			}
		}

		public void Show()
		{
			// From Outbound the phase is kept, so an interrupted hide reverses from its current
			// point instead of restarting at 0.
			if (State == GUIEffectState.Hidden || State == GUIEffectState.Outbound)
			{
				if (State == GUIEffectState.Hidden)
				{
					TransitionPhase = 0f;
				}
					
				ShowPhase = 0f;	
				State = GUIEffectState.Inbound;
				OnInboundBegin();
			}
		}
		
		/// <summary>
		/// Forcing Hidden first makes Show restart the inbound transition from phase 0, whatever
		/// the current state.
		/// </summary>
		public void Reshow()
		{
			State = GUIEffectState.Hidden;
			Show();
		}

		/// <summary>
		/// Forces a full outbound run from phase 1, even from Hidden or in the middle of a
		/// transition.
		/// </summary>
		public void Rehide()
		{
			State = GUIEffectState.Shown;
			TransitionPhase = 1f;
			Hide();
		}
		
		public void Hide()
		{
			if (State == GUIEffectState.Inbound || State == GUIEffectState.Shown)
			{
				State = GUIEffectState.Outbound;
				OnOutboundBegin();
			}
		}
		
		public virtual void Reset()
		{
			State = GUIEffectState.Hidden;
			TransitionPhase = 0f;
			ShowPhase = 0f;
		}
		
		/// <summary>
		/// Jumps straight to the shown stage without running the inbound transition or its hooks.
		/// </summary>
		public virtual void Set()
		{
			State = GUIEffectState.Shown;
			TransitionPhase = 1f;
			ShowPhase = 0f;
			ShowElapsedTime = 0f;
		}
		
		public void UpdateEffect(GUIUpdateContext _context)
		{
			switch(State)
			{
				case GUIEffectState.Inbound:
				{
					// A zero duration completes at once and ignores the delay. Example: a 0.5 s
					// duration at 0.02 s per frame adds 0.04 each frame and reaches 1 after 25
					// frames. Math.Min clamps to exactly 1f, so the equality test below is
					// reliable.
					if(InboundDuration == 0f)
					{
						TransitionPhase = 1f;
					}
					else if(delayTimer < InboundDelay)
					{
						delayTimer += _context.FrameTime;
					}
					else
					{
						float delta = _context.FrameTime / InboundDuration;
						TransitionPhase = Math.Min(TransitionPhase + delta, 1f);
					}
					
					Update(_context);
					
					if(TransitionPhase == 1f)
					{
						if(screenSpecial != null)
							screenSpecial.ScreenManager.InhibitInput = false;
						OnInboundEnd();
						
						// A zero show duration skips Shown entirely and starts hiding at once.
						if(ShowDuration != 0f)
						{
							State = GUIEffectState.Shown;
							if(RemoveFromOwnerOnShown && Owner != null)
							{
								Owner.RemoveEffect(this);
							}
							ShowElapsedTime = 0f;
							ShowPhase = 0f;
						}
						else
						{
							State = GUIEffectState.Outbound;
							OnOutboundBegin();
						}
					}
					
					break;
				}
				
				case GUIEffectState.Outbound:
				{
					if(OutboundDuration == 0f)
					{
						TransitionPhase = 0f;
					}
					else if(delayTimer < OutboundDelay)
					{
						delayTimer += _context.FrameTime;
					}
					else
					{
						float delta = _context.FrameTime / OutboundDuration;
						TransitionPhase = Math.Max(TransitionPhase - delta, 0f);
					}
					
					Update(_context);
					
					if(TransitionPhase == 0f)
					{
						OnOutboundEnd();
						State = GUIEffectState.Hidden;
						
						if(RemoveFromOwnerOnDone && Owner != null)
						{
							Owner.RemoveEffect(this);
						}
					}
					
					break;
				}
				
				case GUIEffectState.Shown:
				{
					ShowElapsedTime += _context.FrameTime;
					
					if(ShowDuration == Forever)
					{
						ShowPhase = 0f;
						
						if (ShowCycleTime != 0f)
						{
							// Sinusoid with period ShowCycleTime, starting at 0.5 and ranging over
							// 0 to 1. For example, with a 2 s cycle and 0.5 s elapsed, 0.5 + 0.5 *
							// sin(π/2) = 1.
							ShowPhase = 0.5f + (0.5f * (float)Math.Sin(2.0 * Math.PI * ShowElapsedTime / ShowCycleTime)); 
						}
						
						Update(_context);
					}
					else
					{
						float delta = 1f;
						
						// A zero duration, which Set can leave in place, makes the stage expire on
						// the first update.
						if(ShowDuration != 0f)
						{
							delta = _context.FrameTime / ShowDuration;
						}
						
						ShowPhase = Math.Min(ShowPhase + delta, 1f);
						
						Update(_context);
						
						if(ShowPhase == 1f)
						{
							OnShowExpired();
							State = GUIEffectState.Outbound;
							OnOutboundBegin();
						}
					}
					break;
				}
				
				default:
				{
					Update(_context);
					break;
				}
			}
		}	
	}	
}
