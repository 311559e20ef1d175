/*
 * Follows one touch at a time from the global gesture system and scores it against a set of
 * StrokingComponent regions, with trail, particle and sound feedback. SetStrokingComponents swaps
 * in a component set and effect spec, disabling the old set. In coverage mode it also marks which
 * cells of a 15-row screen grid lie inside non-bad components. Update runs per frame: coverage
 * mode clears grid cells along the line from the last touch position to the current one; otherwise
 * the first component reporting a continuing match is fed until it reports done. A short tap
 * outside the cub extent scores negatively. Positions are normalised to a centre origin, with y
 * from -0.5 to 0.5 and x scaled by the aspect ratio.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utils;
using GameCodeShared;

public class StrokingTouchSystem
{
	/// <summary>
	/// Sizes the coverage grid from the screen aspect. At 1920×1080, the aspect is about 1.778 and
	/// a cell is 1/15 ≈ 0.0667, so the width is (int)26.67 = 26 columns.
	/// </summary>
	public StrokingTouchSystem(System.Random _random)
	{
		m_random = _random;
		m_gestureHandler = new GestureLib.GestureSystem.NewGestureHandler(HandleNewTouch);
		GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);

		m_coverageGridDiv = 1.0f / c_coverageGridHeight;
		m_normalisedScreenWidth = (float)Screen.width / (float)Screen.height;
		m_coverageGridWidth = (int)(m_normalisedScreenWidth / m_coverageGridDiv);
		m_particleCoverage = new bool[m_coverageGridWidth, c_coverageGridHeight];
	}
	
	
	/// <summary>
	/// Silences the sound, deactivates particles and unregisters the gesture handler. Each field is
	/// nulled, so repeat calls do nothing.
	/// </summary>
	public void OnDestroy()
	{
		if(m_soundEffectSource != null)
		{
			AudioSourceWrapper.SetVolume(m_soundEffectSource, 0.0f);
			m_soundEffectSource = null;
		}

		if(m_particles != null)
		{
			m_particles.active = false;
			m_particles = null;
		}
		
		if(m_gestureHandler != null)
		{
			GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
			m_gestureHandler = null;
		}
	}
	

	/// <summary>
	/// Turns off the previous particle group and components, giving the old particles
	/// extraDestroySpeed 5 when _previousQuickOut is set. It then installs the new set.
	/// </summary>
	public void SetStrokingComponents(List<StrokingComponent> _components, StrokingEffectsSpec _effects,
		float _coverageMultiplier, StrokingComponent[] _cubExtent, bool _previousQuickOut)
	{
		if(m_particles != null)
		{
			m_particles.active = false;
			if(_previousQuickOut)
			{
				m_particles.extraDestroySpeed = 5.0f;
			}
			m_particles = null;
		}
		
		if(m_strokingComponents != null)
		{
			foreach(StrokingComponent component in m_strokingComponents)
			{
				component.enabled = false;
			}
		}
		if(m_cubExtent != null)
		{
			foreach(StrokingComponent component in m_cubExtent)
			{
				component.enabled = false;
			}
		}
		
		m_effects = _effects;
		// The per-emitter arrays are dropped so they are rebuilt to match the new spec's emitter
		// counts.
		m_dumpEmitterAccTime = null;
		m_touchMoveEmitterLastPos = null;
		m_touchMoveEmitterLastTouchPos = null;
		// Without an effects spec, coverage mode is off.
		m_coverageMode = _effects == null ? false : _effects.coverageMode;
		
		m_strokingComponents = _components;
		m_cubExtent = _cubExtent;
		
		// Fill the coverage grid
		if(m_strokingComponents != null)
		{
			foreach(StrokingComponent component in m_strokingComponents)
			{
				component.enabled = true;
			}
			
			if(m_coverageMode)
			{
				// A cell counts when its centre lies in any non-bad component. Cells left false
				// are never cleared or counted in Update.
				m_gridCellsToGo = 0;
				for(int x = 0; x < m_coverageGridWidth; ++x)
				{
					for(int y = 0; y < c_coverageGridHeight; ++y)
					{
						m_particleCoverage[x, y] = false;
						Vector2 testPos = GetTouchPosOfGridCell(x, y);
						
						foreach(StrokingComponent component in m_strokingComponents)
						{
							if(!component.badArea && component.IsInside(testPos))
							{
								m_particleCoverage[x, y] = true;
								++m_gridCellsToGo;
								break;
							}
						}
					}
				}
				
				if(m_effects != null)
				{
					// The target is scaled and truncated: 200 cells × threshold 0.8 × multiplier
					// 1.0 = 160 cells to clear.
					m_gridCellsToGo = (int)((float)m_gridCellsToGo * m_effects.coverageCompleteThreshold * _coverageMultiplier);
				}
			}
			
			if(m_effects != null)
			{
				// A particle group exists only when both components and effects are set; spawned
				// particles are added to it.
				m_particles = new StrokingParticleGroup();
				m_particles.active = true;
				
				if(m_effects.continuousTouchEmitters != null)
				{
					foreach(StrokingParticles particles in m_effects.continuousTouchEmitters)
					{
						particles.AddToStrokingGroup(m_particles, false);
					}
				}
				if(m_effects.continuousTouchMoveEmitters != null && m_effects.continuousTouchMoveEmitters.Length > 0)
				{
					foreach(StrokingParticles particles in m_effects.continuousTouchMoveEmitters)
					{
						particles.AddToStrokingGroup(m_particles, false);
					}
				}
				if(m_effects.dumpedTouchEmitterPrefabs != null && m_effects.dumpedTouchEmitterPrefabs.Length > 0)
				{
					// One time accumulator per dumped emitter prefab, used in UpdateTouchEmitters.
					m_dumpEmitterAccTime = new float[m_effects.dumpedTouchEmitterPrefabs.Length];
				}
				
			}
		}
		
		if(m_cubExtent != null)
		{
			foreach(StrokingComponent component in m_cubExtent)
			{
				component.enabled = true;
			}
		}
		
		// Rebuilds per-component match progress and clears the active component, so the new set
		// starts unmatched.
		ClearMatchStates();
		m_activeStrokingComponent = null;
	}
	

	
	/// <summary>
	/// Creates one fresh MatchState per component in the same order, so m_matchStates[i] pairs with
	/// m_strokingComponents[i].
	/// </summary>
	protected void ClearMatchStates()
	{
		if(m_strokingComponents == null)
		{
			m_matchStates = null;
		}
		else
		{
			m_matchStates = new List<StrokingComponent.MatchState>(m_strokingComponents.Count);
			foreach(StrokingComponent component in m_strokingComponents)
			{
				m_matchStates.Add(new StrokingComponent.MatchState());
			}
		}
	}

	/// <summary>
	/// Adopts only the first gesture of a batch, and only when no touch is tracked; other touches
	/// are ignored until the current one ends.
	/// </summary>
	private void HandleNewTouch(GestureLib.GestureSystem.GestureStateCollection _newGestures)
	{
		if(m_currentTouch == null && _newGestures.Count > 0)
		{
			m_currentTouch = _newGestures[0];
			m_lastTouchPos = m_currentTouch.UnfilteredTouchPosition;
		}
	}

	/// <summary>
	/// The trail is created lazily and fed only in non-coverage mode while a touch is active; in
	/// every other case it is destroyed.
	/// </summary>
	public void Update()
	{
		if(m_currentTouch != null && m_currentTouch.IsActive && !m_coverageMode && m_strokingComponents != null)
		{
			if(m_trail == null)
			{
				m_trail = TrailEffectManager.Get.CreateTrail("StrokingTrail");
			}

			Matrix4x4 trailMatrix = GetTrailMatrix(m_currentTouch);
			m_trail.AddTransform(trailMatrix);
		}
		else
		{
			// if the touch has ended, drop reference and let it get cleaned up
			if(m_trail != null)
			{
				TrailEffectManager.Get.DestroyTrail(m_trail);
			}
			m_trail = null;
		}

		// With no main camera, touch handling, emitters, sound and the last-position update are
		// all skipped for this frame.
		if(Camera.main == null)
		{
			return;
		}
		
		if(m_currentTouch != null)
		{
			m_timeInactive = 0.0f;
			
			if(m_currentTouch.IsActive)
			{
				if(m_coverageMode)
				{
					m_activeStrokingComponent = null;
					if(m_strokingComponents != null)
					{
						Vector2 normalisedPos0 = NormaliseTouchPosition(m_lastTouchPos);
						Vector2 normalisedPos1 = NormaliseTouchPosition(m_currentTouch.UnfilteredTouchPosition);
						// Converts to grid indices: y is shifted by 0.5 and x by half the grid
						// width. Normalised (0,0) on a 26-column grid gives column 13 and row
						// (int)7.5 = 7.
						int startGridY = (int)((normalisedPos0.y + 0.5f) / m_coverageGridDiv);
						int startGridX = (int)((normalisedPos0.x + m_coverageGridWidth * m_coverageGridDiv * 0.5f) / m_coverageGridDiv);
						int endGridY = (int)((normalisedPos1.y + 0.5f) / m_coverageGridDiv);
						int endGridX = (int)((normalisedPos1.x + m_coverageGridWidth * m_coverageGridDiv * 0.5f) / m_coverageGridDiv);
						
						// Bresenham line algorithm
						int xDiff = Mathf.Abs(endGridX - startGridX);
						int yDiff = Mathf.Abs(endGridY - startGridY);
						int x = startGridX;
						int y = startGridY;
						int x_dir = (startGridX < endGridX) ? 1 : -1;
						int y_dir = (startGridY < endGridY) ? 1 : -1;
						// D is Bresenham's error term. Each step visits one cell from the start
						// cell to the end cell inclusive, and can move diagonally.
						int D = xDiff - yDiff;
						
						while(true)
						{
							foreach(StrokingComponent component in m_strokingComponents)
							{
								// Every cell on the line is tested with the current touch
								// position, so cells are cleared only while the touch lies inside
								// some component.
								if(component.IsInside(normalisedPos1))
								{
									m_activeStrokingComponent = component;
									
									// Indices are range-checked because touch positions can fall
									// outside the grid.
									if(y >= 0 && y < c_coverageGridHeight && x >= 0 && x < m_coverageGridWidth && m_particleCoverage[x, y])
									{
										CoverCell(GetTouchPosOfGridCell(x, y));
										m_particleCoverage[x, y] = false;
										--m_gridCellsToGo;
									}
									
									// The component is scored 0 while cells remain, and 1000 once
									// the remaining count reaches zero or below.
									if(m_gridCellsToGo > 0)
									{
										m_activeStrokingComponent.Score(0.0f, 0.0f);
									}
									else
									{
										m_activeStrokingComponent.Score(1000.0f, 1000.0f);
									}
									break;
								}
							}
							
							if(x == endGridX && y == endGridY)
							{
								break;
							}
							
							int e2 = 2 * D;
							if(e2 > -yDiff)
							{
								D -= yDiff;
								x += x_dir;
							}
							if(e2 < xDiff)
							{
								D += xDiff;
								y += y_dir;
							}
						}
					}
				}
				else if(m_activeStrokingComponent != null)
				{
					// Active component is still the same as it was last frame
					StrokingComponent.MatchType matchType = m_activeStrokingComponent.MatchAndScore(NormaliseTouchPosition(m_currentTouch.UnfilteredTouchPosition), Time.deltaTime, ref m_activeMatchState);
					switch(matchType)
					{
					case StrokingComponent.MatchType.MatchDone:
						m_activeStrokingComponent = null;
						break;
					}
				}
				else if(m_strokingComponents != null)
				{
					// Need to work out which is the active component
					for(int i = 0; i < m_strokingComponents.Count; ++i)
					{
						bool found = false;
						// The stored state is read, passed by ref and written back. MatchTooShort
						// keeps its progress, while NoMatch and MatchDone restart it. The first
						// component in list order to report MatchContinuing wins, and the other
						// pending states are reset.
						StrokingComponent.MatchState matchState = m_matchStates[i];
						StrokingComponent.MatchType matchType = m_strokingComponents[i].MatchAndScore(NormaliseTouchPosition(m_currentTouch.UnfilteredTouchPosition), Time.deltaTime, ref matchState);
						switch(matchType)
						{
						case StrokingComponent.MatchType.MatchContinuing:
							m_activeStrokingComponent = m_strokingComponents[i];
							m_activeMatchState = matchState;
							ClearMatchStates();
							found = true;
							break;
						case StrokingComponent.MatchType.MatchTooShort:
							m_matchStates[i] = matchState;
							break;
						case StrokingComponent.MatchType.NoMatch:
						case StrokingComponent.MatchType.MatchDone:
							m_matchStates[i] = new StrokingComponent.MatchState();
							break;
						}
						
						if(found)
						{
							break;
						}
					}
				}
			}
			else
			{
				// Check for tap in the bad zone
				if(m_currentTouch.TouchDuration < 0.5f && m_cubExtent != null && m_cubExtent.Length > 0 && m_strokingComponents != null && m_strokingComponents.Count > 0)
				{
					Vector2 normalisedPos = NormaliseTouchPosition(m_currentTouch.UnfilteredTouchPosition);
					
					bool outsideCub = true;
					foreach(StrokingComponent component in m_cubExtent)
					{
						if(component.IsInside(normalisedPos))
						{
							outsideCub = false;
							break;
						}
					}
						
					if(outsideCub)
					{
						m_strokingComponents[0].Score(-1000.0f, -1000.0f);
					}
				}
				
				// end of current touch
				m_currentTouch = null;
			}
		}
		else
		{
			// With no touch, match progress resets and inactive time accumulates.
			ClearMatchStates();
			m_activeStrokingComponent = null;
			m_timeInactive += Time.deltaTime;
		}
		
		UpdateTouchEmitters();
		UpdateSoundEffect();
		
		if(m_currentTouch != null)
		{
			// Stored last, so next frame's coverage line and emitter segment start from here.
			m_lastTouchPos = m_currentTouch.UnfilteredTouchPosition;
		}
	}
	
	public void SetSoundEffect(AudioSource _source)
	{
		m_soundEffectSource = _source;
	}
	
	private void UpdateTouchEmitters()
	{
		// Skipped while deltaTime is zero. Emitters run only while the touch is over an active
		// non-bad component and has moved since last frame; otherwise the continuous emitters are
		// stopped.
		if(m_effects != null && Time.deltaTime > 0.0f)
		{
			// update continuous touch effect
			bool stopContinuousEmitters = true;
			if(m_currentTouch != null && m_activeStrokingComponent != null && !m_activeStrokingComponent.badArea)
			{
				Vector2 diff = NormaliseTouchPosition(m_currentTouch.UnfilteredTouchPosition) - NormaliseTouchPosition(m_lastTouchPos);
				float distance = diff.magnitude;
				if(distance > 0.0f)
				{
					stopContinuousEmitters = false;
					
					// Touch y is flipped against Screen.height before conversion, at depth 12.
					Vector3 lastPosWorld = Camera.main.ScreenToWorldPoint(new Vector3(m_lastTouchPos.x, Screen.height - m_lastTouchPos.y, 12.0f));
					Vector3 currPosWorld = Camera.main.ScreenToWorldPoint(new Vector3(m_currentTouch.UnfilteredTouchPosition.x, Screen.height - m_currentTouch.UnfilteredTouchPosition.y, 12.0f));
					
					// (re)start continuous emitters
					if(m_effects.continuousTouchEmitters != null && m_effects.continuousTouchEmitters.Length > 0)
					{
						foreach(StrokingParticles particles in m_effects.continuousTouchEmitters)
						{
							particles.transform.position = currPosWorld;	
							particles.DoEmit(true);
						}
					}
					
					// Create particles along the way
					if(m_effects.continuousTouchMoveEmitters != null && m_effects.continuousTouchMoveEmitters.Length > 0)
					{
						if(m_touchMoveEmitterLastPos == null)
						{
							m_touchMoveEmitterLastPos = new Vector3[m_effects.continuousTouchMoveEmitters.Length];
							m_touchMoveEmitterLastTouchPos = new Vector2[m_effects.continuousTouchMoveEmitters.Length];
						}
						
						// The movement is split into steps of at most 0.03 normalised units: a
						// distance of 0.1 gives 4 samples at weightings 0.25, 0.5, 0.75 and 1.0.
						int numSamples = Mathf.CeilToInt(distance / c_strokeMaxParticleStep);
						float frac = 1.0f / (float)numSamples;
						for(int i = 0; i < numSamples; ++i)
						{
							float weighting = Mathf.Clamp01(frac * (i + 1));
							Vector2 testPos = Vector2.Lerp(m_lastTouchPos, m_currentTouch.UnfilteredTouchPosition, weighting);
							Vector3 emitPos = Vector3.Lerp(lastPosWorld, currPosWorld, weighting);

							for(int j = 0; j < m_effects.continuousTouchMoveEmitters.Length; ++j)
							{
								// An idle emitter is started and records its position. A running
								// one emits a single particle only after moving at least minSize
								// in world space, rotated to the touch direction in degrees.
								if(!m_effects.continuousTouchMoveEmitters[j].IsEmitting())
								{
									m_effects.continuousTouchMoveEmitters[j].DoEmit(true);
									m_touchMoveEmitterLastPos[j] = emitPos;
									m_touchMoveEmitterLastTouchPos[j] = testPos;
								}
								else if((emitPos - m_touchMoveEmitterLastPos[j]).magnitude >= m_effects.continuousTouchMoveEmitters[j].particleEmitter.minSize)
								{
									Vector2 dir = (testPos - m_touchMoveEmitterLastTouchPos[j]).normalized;
									m_effects.continuousTouchMoveEmitters[j].particleEmitter.Emit(emitPos, Vector3.zero, m_effects.continuousTouchMoveEmitters[j].particleEmitter.minSize, 
										m_effects.continuousTouchMoveEmitters[j].particleEmitter.minEnergy, new Color(0,0,0,0), Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg, 0.0f);
									m_touchMoveEmitterLastPos[j] = emitPos;
									m_touchMoveEmitterLastTouchPos[j] = testPos;
								}
							}
						}
					}
					
					if(m_dumpEmitterAccTime != null)
					{
						for(int i = 0; i < m_effects.dumpedTouchEmitterPrefabs.Length; ++i)
						{
							// accumulate timing until at least one emit
							float accTimePrev = -m_dumpEmitterAccTime[i];
							m_dumpEmitterAccTime[i] += Time.deltaTime;
							float dumpPeriodMin = 1.0f / m_effects.dumpedTouchEmitterPrefabs[i].maxDumpRate;
							float dumpPeriodMax = 1.0f / m_effects.dumpedTouchEmitterPrefabs[i].minDumpRate;
							float dumpPeriod = dumpPeriodMin + (float)m_random.NextDouble() * (dumpPeriodMax - dumpPeriodMin);
							
							while(m_dumpEmitterAccTime[i] >= dumpPeriod)
							{
								StrokingParticles particle = UnityEngine.Object.Instantiate(m_effects.dumpedTouchEmitterPrefabs[i]) as StrokingParticles;
								if(particle != null)
								{
									particle.AddToStrokingGroup(m_particles, true);
									particle.transform.position = Vector3.Lerp(lastPosWorld, currPosWorld, Mathf.Clamp01(accTimePrev / Time.deltaTime));
									particle.DoEmit(true);
								}
								
								accTimePrev += dumpPeriod;
								m_dumpEmitterAccTime[i] -= dumpPeriod;
								dumpPeriod = dumpPeriodMin + (float)m_random.NextDouble() * (dumpPeriodMax - dumpPeriodMin);
							}
						}
					}
				}
			}
			
			if(stopContinuousEmitters)
			{
				if(m_effects.continuousTouchEmitters != null && m_effects.continuousTouchEmitters.Length > 0)
				{
					foreach(StrokingParticles particles in m_effects.continuousTouchEmitters)
					{
						particles.DoEmit(false);
					}
				}
				
				if(m_effects.continuousTouchMoveEmitters != null && m_effects.continuousTouchMoveEmitters.Length > 0)
				{
					foreach(StrokingParticles particles in m_effects.continuousTouchMoveEmitters)
					{
						particles.DoEmit(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Maps a normalised grid position to the viewport: x is divided by the aspect ratio and
	/// shifted by 0.5, y is flipped, and the depth is 12. One instance of each coverage prefab
	/// spawns there.
	/// </summary>
	private void CoverCell(Vector2 _pos)
	{
		if(m_effects != null && m_effects.coverageTouchEmitterPrefabs != null)
		{
			Vector3 viewPos = new Vector3(0.5f + _pos.x / m_normalisedScreenWidth, 0.5f - _pos.y, 12.0f);
			Vector3 worldPos = Camera.main.ViewportToWorldPoint(viewPos);
			
			foreach(StrokingParticles particlePrefab in m_effects.coverageTouchEmitterPrefabs)
			{
				StrokingParticles particle = UnityEngine.Object.Instantiate(particlePrefab) as StrokingParticles;
				if(particle != null)
				{
					particle.AddToStrokingGroup(m_particles, true);
					particle.transform.position = worldPos;
					particle.DoEmit(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Volume rises at 4 per second while stroking and falls at the same rate otherwise, so a full
	/// fade takes 0.25 s. The source follows the touch at depth 1.
	/// </summary>
	private void UpdateSoundEffect()
	{
		if(m_soundEffectSource != null)
		{
			if(m_currentTouch != null && m_activeStrokingComponent != null)
			{
				Vector3 worldPos = new Vector3(m_currentTouch.UnfilteredTouchPosition.x, Screen.height - m_currentTouch.UnfilteredTouchPosition.y, 1.0f);
				m_soundEffectSource.transform.position = Camera.main.ScreenToWorldPoint(worldPos);
				
				AudioSourceWrapper.SetVolume(m_soundEffectSource, Mathf.Min(1.0f, AudioSourceWrapper.GetVolume(m_soundEffectSource) + Time.deltaTime * c_soundFadeSpeed));
			}
			else
			{
				AudioSourceWrapper.SetVolume(m_soundEffectSource, Mathf.Max(0.0f, AudioSourceWrapper.GetVolume(m_soundEffectSource) - Time.deltaTime * c_soundFadeSpeed));
			}
		}
	}

	public float timeInactive
	{
		get { return m_timeInactive; }
	}

	/// <summary>
	/// At 1920×1080, touch (1440, 270) gives x = 0.25 × 1.778 ≈ 0.444 and y = -0.25. Y is not
	/// flipped here.
	/// </summary>
	public static Vector2 NormaliseTouchPosition(Vector2 _touchPosition)
	{
		float x = _touchPosition.x / Screen.width - 0.5f;
		x *= ((float)Screen.width / (float)Screen.height);
		float y = _touchPosition.y / Screen.height - 0.5f;
		return new Vector2(x, y);
	}
	
	/// <summary>
	/// Returns the centre of a cell, reversing the index conversion in Update: cell (13, 7) on a
	/// 26-column grid gives about (0.033, 0.0).
	/// </summary>
	private Vector2 GetTouchPosOfGridCell(int _x, int _y)
	{
		return new Vector2(
			 -m_coverageGridWidth * m_coverageGridDiv * 0.5f + m_coverageGridDiv * 0.5f + m_coverageGridDiv * _x,
			 -0.5f + m_coverageGridDiv * 0.5f + m_coverageGridDiv * _y);
	}

	public bool IsActiveStroking()
	{
		return m_activeStrokingComponent != null;
	}

	/// <summary>
	/// Uses the filtered TouchPosition at depth 10. The trail faces from the previous touch point
	/// to the current one, and falls back to Vector3.right with fewer than two points or a move
	/// under 0.1 world units.
	/// </summary>
	protected static Matrix4x4 GetTrailMatrix(GestureLib.GestureState _gestureState)
	{
		Vector3 worldPosition = Camera.main.ScreenToWorldPoint(new Vector3(_gestureState.TouchPosition.x, 
		                                                                    Screen.height - _gestureState.TouchPosition.y, 
		                                                                    10.0f));

		Vector3 trailVector = Vector3.right;
		if(_gestureState.TouchPoints.Count > 1)
		{
			Vector2 prevTouchPos = _gestureState.TouchPoints[_gestureState.TouchPoints.Count-2];
			Vector3 prevWorldPosition = Camera.main.ScreenToWorldPoint(new Vector3(prevTouchPos.x, 
				                                                                   Screen.height - prevTouchPos.y, 
				                                                                   10.0f));
			trailVector = worldPosition - prevWorldPosition;
			if(trailVector.sqrMagnitude < 0.01f)
			{
				trailVector = Vector3.right;
			}
		}
		Quaternion trailOrientation = Quaternion.LookRotation(trailVector, Vector3.forward);

		Matrix4x4 offsetMatrix = Matrix4x4.identity;
		offsetMatrix.SetTRS(worldPosition, trailOrientation, Vector3.one);

		return offsetMatrix;
	}

	/// <summary>
	/// Rows in the coverage grid; the column count comes from the screen aspect in the constructor.
	/// </summary>
	private const int c_coverageGridHeight = 15;
	private const float c_strokeMaxParticleStep = 0.03f;
	private const float c_soundFadeSpeed = 4.0f;
	
	private System.Random m_random;
	private GestureLib.GestureSystem.NewGestureHandler m_gestureHandler;

	private GestureLib.GestureState m_currentTouch = null;
	private Vector2 m_lastTouchPos;

	private List<StrokingComponent> m_strokingComponents = null;
	private StrokingComponent[] m_cubExtent = null;
	private StrokingComponent m_activeStrokingComponent = null;
	
	private bool m_coverageMode = false;
	private List<StrokingComponent.MatchState> m_matchStates = null;
	/// <summary>
	/// Progress of the active component, taken from m_matchStates when that component was chosen.
	/// </summary>
	private StrokingComponent.MatchState m_activeMatchState;
	private StrokingEffectsSpec m_effects = null;
	/// <summary>
	/// True for cells inside a component that have not yet been touched in coverage mode.
	/// </summary>
	private bool[,] m_particleCoverage;
	/// <summary>
	/// Cells still to clear before coverage scores 1000; it can go below zero.
	/// </summary>
	private int m_gridCellsToGo = 0;
	
	private StrokingParticleGroup m_particles = null;
	
	private int m_coverageGridWidth;
	private float m_coverageGridDiv;
	private float m_normalisedScreenWidth;
	
	private float[] m_dumpEmitterAccTime = null;
	private Vector3[] m_touchMoveEmitterLastPos = null;
	private Vector2[] m_touchMoveEmitterLastTouchPos = null;

	public TrailEffectManager.Trail m_trail = null;
	
	private AudioSource m_soundEffectSource = null;

	/// <summary>
	/// Seconds without a tracked touch; reset each frame a touch exists.
	/// </summary>
	private float m_timeInactive = 0.0f;
}
