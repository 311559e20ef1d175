using System;
using System.Collections.Generic;
using UnityEngine;
using GestureLib;

namespace GestureLib
{
	/**
	 * GestureSystem is a singleton that manages the full lifecycle of touch objects 
	 * (a.k.a. gesture objects) 
	 * We receive the touch info from Unity and pass it to the TouchHandlers 
	 * The touch handlers pass back individual gestures when a touch starts to move, or many 
	 * gestures along the touch path as it moves 
	 * Client code can attach to gesture and touch events that we raise 
	 **/
	public class GestureSystem
	{
		// Constants.
		internal const int c_maxActiveTouches = 5;
		internal const float c_maxTouchLength = 30f;
		internal const float c_minInitialSwipeLength = 100f; // avoids detection of 'swipe down/up' in a fast pinch, whilst still picking up velocity of a quick fling 
		internal const float c_swipeMinInflectionAngle = 165f; // only works if at least 3 points in the simplified path. Can be reduced on higher DPI displays 
		internal const float c_maxCircleEdgeAngle = 80f; // only works if at least 4 points in the simplified path 

		public class GestureStateCollection : List<GestureState>
		{
			public GestureStateCollection(int _maxGestures)
				:base(_maxGestures) {}
			public static GestureStateCollection Empty = new GestureStateCollection(0);
		}

		private class ActiveGestureCollection : List<TouchProcessor>
		{
			public ActiveGestureCollection(int _maxGestures)
				:base(_maxGestures)
			{ }
		}

		private class TouchHandlerMap : Dictionary<int, TouchProcessor> {}

		// New gestures are notified through a list of handlers called every frame.
		public delegate void NewGestureHandler(
			GestureStateCollection _newGestures
			);

		// members
		private int m_timeStamp;
		private TouchHandlerMap m_touchProcessors;
		private long m_baseTickCount;
		private List<NewGestureHandler> m_newGestureHandlers;

		GestureSet m_gestureSet = new GestureSet();

		public GestureSystem()
		{
			m_timeStamp = 0;
			m_touchProcessors = new TouchHandlerMap();
			m_newGestureHandlers = new List<GestureSystem.NewGestureHandler>();
			m_baseTickCount = System.DateTime.Now.Ticks;
		}

		public void AddNewGestureHandler(NewGestureHandler _handler)
		{
			m_newGestureHandlers.Add(_handler);
		}

		public void RemoveNewGestureHandler(NewGestureHandler _handler)
		{
			m_newGestureHandlers.Remove(_handler);
		}

		public void ClearInputHandlers()
		{
			m_newGestureHandlers.Clear();
		}

		/**
		 * Access to GestureSet that represents memorized gestures
		 * used for touch recognition training
		 **/
		public GestureSet GestureSet
		{
			get { return m_gestureSet; }
			set { m_gestureSet = value; }
		}

		public void Advance()
		{
			m_timeStamp++;

			// Whole milliseconds since startup, stored in an int. This overflows after about 24.8
			// days of runtime (2147483647 ms).
			int posTimeMs = (int)(Time.realtimeSinceStartup * 1000.0f);

			// Collect mouse and touches into a collection of newly changed GestureStates.
			GestureStateCollection newGestureStates = null;
			if (Input.touches.Length > 0)
			{
				newGestureStates = new GestureStateCollection(c_maxActiveTouches);
				foreach (Touch touch in Input.touches)
				{
					int touchId = touch.fingerId;
					Vector2 touchPos = touch.position;
					// Unity reports touch positions with y growing upward from the bottom edge.
					// Flipping it here makes y grow downward, and every later vector, angle and
					// winding test works in that space.
					touchPos.y = Screen.height - touchPos.y; // convert to global coordinate system
					ProcessTouch(touchId, touchPos, posTimeMs, ref newGestureStates);
				}
			}

			// If any TouchHandlers need to complete then make a list of them
			if (m_touchProcessors.Count > 0)
			{
				// Completed processors are collected first because removing entries from a
				// Dictionary while enumerating it throws.
				var completeGestures = new List<TouchProcessor>(m_touchProcessors.Count);
				foreach (var chData in m_touchProcessors)
				{
					var handler = chData.Value;
					// EndUpdate stamps a processor with the current frame number. A stale stamp
					// means its finger was missing from Input.touches this frame, so the touch is
					// treated as lifted.
					if (handler.TimeStamp != m_timeStamp)
					{
						// Mark it as complete then update it to let it detect fling gestures etc. 
						handler.SetCompleted();
						// Only the plain Gesture type is classified on lift. Swipe and circle
						// types keep their live tracked state instead.
						if (handler.Type == GestureState.Types.Gesture)
							handler.UpdateGesture(m_gestureSet, false);
						completeGestures.Add(handler);
					}
				}

				// Delete all completed TouchProcessors after iterating through the dict 
				foreach (var pHandler in completeGestures)
				{
					m_touchProcessors.Remove(pHandler.TouchID);
				}
			}

			// Handlers are called every frame, even with no touches. On those frames they get the
			// shared empty collection, never null.
			newGestureStates = newGestureStates ?? GestureStateCollection.Empty;

			// Call all new gesture handlers once per frame.
			// Before this call, all new gestures have capture = false. 
			// After the call, only non-captured gestures remain in the gesture list. 
			foreach (NewGestureHandler handler in m_newGestureHandlers.ToArray())
			{
				handler(newGestureStates);

				// Retain only the uncaptured gestures
				for (int ig = 0; ig < newGestureStates.Count; )
				{
					// Captured states are removed after each handler, so later handlers see only
					// uncaptured ones.
					if (newGestureStates[ig].IsCaptured)
					{
						// Not all types get captured, but none from this frame are passed to subsequent handlers. 
						newGestureStates.RemoveAt(ig);
					}
					else
						++ig;
				}
			}
		}

		private void ProcessTouch(int _touchID, Vector2 _touchPos, int _timeNow, ref GestureStateCollection _newGestureStates)
		{
			bool bIsNewGesture = false;
			TouchProcessor handler;
			if (!m_touchProcessors.TryGetValue(_touchID, out handler))
			{
				handler = new TouchProcessor(_touchID, _timeNow);
				m_touchProcessors.Add(_touchID, handler);
				bIsNewGesture = true;
				// A GestureState is created only on the frame a touch first appears, so each touch
				// is offered to handlers once. Afterwards it reads the processor's live data.
				_newGestureStates.Add(new GestureState(handler));
			}
			else
			{
				var moved = _touchPos - handler.Builder.EndPosition;
				var sqrLength = moved.sqrMagnitude;
				// A held touch must move more than 100 units to add a point. Otherwise the squared
				// distance is compared with c_minInitialSwipeLength as it stands, so 100 admits
				// moves longer than 10 units. Smaller moves only update UnfilteredPosition.
				var isHolding = handler.LastHoldDuration > 0.1f;

				// Gesture may be a quick swipe between repeated events
				if (sqrLength > (isHolding ? 100f * 100f : c_minInitialSwipeLength))
					bIsNewGesture = true;
			}

			handler.BeginUpdate();
			handler.Builder.UnfilteredPosition = _touchPos;

			if (bIsNewGesture)
			{
				GestureState.Types wasType = handler.Type;
				handler.AddPoint(_touchPos, _timeNow);
				GestureState.Types type = handler.Type;
				// When AddPoint switches away from Gesture, the stretch that preceded the switch
				// is classified before it is lost.
				if (type != wasType && wasType == GestureState.Types.Gesture)
					handler.UpdateGesture(m_gestureSet, true);
			}

			// This must run every frame the finger is down, even without a new point. It keeps the
			// processor from being completed, and it lets LastHoldDuration grow while the finger
			// rests.
			handler.EndUpdate(m_timeStamp, _timeNow);
		}

		/**
		 * State and derived data for each touch.
		 **/ 
		internal class TouchProcessor
		{
			public TouchProcessor(int _touchID, int _timeNow)
			{
				m_touchID = _touchID;
				m_isActive = true; // must start as active so that new gesture processing path is followed for the first touch 
				m_initialTouchTime = _timeNow;
				m_lastMoveTime = _timeNow;
				m_lastTouchTime = _timeNow;
				m_lastMoveStartTime = _timeNow;
				m_lastMoveStartIdx = 0;
				m_builder = new Gesture.Shape.Builder();
			}

			/// <summary>
			/// cos 165° ≈ -0.966. A dot product of consecutive unit edge directions below this
			/// means the path reversed by more than 165°.
			/// </summary>
			private static readonly float c_swipeMinInflectionAngleCos = (float)Math.Cos(Mathf.Deg2Rad * c_swipeMinInflectionAngle);
			/// <summary>
			/// cos 80° ≈ 0.174. Consecutive edges must turn by less than 80° to continue a circle.
			/// </summary>
			private static readonly float c_maxCircleEdgeAngleCos = (float)Math.Cos(Mathf.Deg2Rad * c_maxCircleEdgeAngle);

			public GestureState.Types Type { get { return m_type; } }

			public int TouchID
			{
				get { return m_touchID; }
			}

			public bool IsActive
			{
				get { return m_isActive; }
			}

			public float LastHoldDuration
			{
				// Seconds since the last accepted point. For example, a last move at 1000 ms and a
				// touch at 1250 ms give 0.25.
				get { return (float)TimeSpan.FromMilliseconds(m_lastTouchTime - m_lastMoveTime).TotalSeconds; }
			}

			public float TouchDuration
			{
				get { return (float)TimeSpan.FromMilliseconds(m_lastTouchTime - m_initialTouchTime).TotalSeconds; }
			}
			
			public float LastMoveDuration
			{
				get { return (float)TimeSpan.FromMilliseconds(m_lastMoveTime - m_lastMoveStartTime).TotalSeconds; }
			}

			public Vector2 LastMoveVector
			{
				get { return m_builder.EndPosition - m_builder.SourcePoints[m_lastMoveStartIdx]; }
			}
			
			public int LastMoveStartIdx
			{
				get { return m_lastMoveStartIdx; }
			}
			
			public float LongestHoldAtInflection
			{
				get { return m_longestHoldAtInflection; }
			}
			
			public float LongestHoldMidLine
			{
				get { return m_longestHoldMidLine; }
			}
			
			public Gesture.Shape.Builder Builder
			{
				get { return m_builder; }
			}

			public int TimeStamp
			{
				get { return m_timeStamp; }
			}
			
			public States State
			{
				get { return m_state; }
				set { m_state = value; }
			}

			public Gesture Gesture
			{
				get { return m_gesture; }
				set { m_gesture = value; }
			}

			public Gesture PossibleGesture
			{
				get { return m_possibleGesture; }
				set { m_possibleGesture = value; }
			}

			public int GestureStartIdx
			{
				get { return m_gestureStartIdx; }
			}
		
			public int SwipeFirstSimplifiedPointIdx
			{
				get { return m_swipeSimplifiedStartIdx; }
			}

			public int SwipeCount
			{
				get { return m_type == GestureState.Types.RepeatedSwipe ? m_activeSwipeCount : 0; }
			}

			public float SwipeAngle
			{
				// Degrees between the swipe direction and (0,1), which points down the screen in
				// the flipped space. The range is 0 to 180, with no side information.
				get { return m_type == GestureState.Types.RepeatedSwipe ? (float)(180/Math.PI * Math.Acos(Vector2.Dot(Vector2.up, m_prevEdgeVect))) : float.NaN; }
			}

			public Vector2 SwipeStartPos
			{
				get { return m_type == GestureState.Types.RepeatedSwipe ? m_swipeStartPos : new Vector2(float.NaN, float.NaN); }
			}

			public Vector2 SwipeEndPos
			{
				get { return m_type == GestureState.Types.RepeatedSwipe ? m_swipeEndPos : new Vector2(float.NaN, float.NaN); }
			}

			public Vector2 SwipeVector
			{
				get { return m_type == GestureState.Types.RepeatedSwipe ? m_prevEdgeVect : new Vector2(float.NaN, float.NaN); }
			}
			
			public float SwipeLength
			{
				get { return m_type == GestureState.Types.RepeatedSwipe ? Vector2.Distance(m_swipeStartPos, m_swipeEndPos) : float.NaN;}
			}
			
			public float SwipeDuration
			{
				get { return m_type == GestureState.Types.RepeatedSwipe ? (m_swipeEndTime-m_swipeStartTime)*0.001f : float.NaN ; }
			}

			public Vector2 CircleCentre
			{
				get { return m_type == GestureState.Types.CircularSwipe ? m_circleCentre : new Vector2(float.NaN, float.NaN);}
			}

			public float CircleRadius
			{
				get { return m_type == GestureState.Types.CircularSwipe ? m_circleRadius : float.NaN ; }
			}

			public bool CircleIsClockwise
			{
				get { return m_type == GestureState.Types.CircularSwipe ? m_circleIsClockwise : false; }
			}

			public int CircleRotationCount
			{
				get { return m_type == GestureState.Types.CircularSwipe ? m_circleRotationCount : 0; }
			}

			public int CircleRotationDuration
			{
				get { return m_type == GestureState.Types.CircularSwipe ? m_circleRotationDuration : 0; }
			}

			public void BeginUpdate()
			{ }

			public void EndUpdate(int _timeStamp, int _timeNow)
			{
				m_timeStamp = _timeStamp;
				m_lastTouchTime = _timeNow;
			}

			public void SetCompleted() { m_isActive = false; }

			public bool GetPreviousGestureInfo(out GestureState.Types _rtnAction, out int _rtnStartIdx, out int _rtnEndIdx)
			{
				if (m_gestureStartIdx != m_prevGestureStartIdx)
				{
					_rtnAction = m_prevGestureType;
					_rtnStartIdx = m_prevGestureStartIdx;
					_rtnEndIdx = m_gestureStartIdx;
					return true;
				}
				else
				{
					_rtnAction = GestureState.Types.None;
					_rtnStartIdx = 0;
					_rtnEndIdx = 0;
					return false;
				}
			}

			public void AddPoint(Vector2 _pos, int _timeNow)
			{
				var timeForLastHoldMs = -1f;
				// A pause longer than m_minHoldTime starts a new move at the latest source point.
				// The pause length is recorded only if the finger had already moved once, not for
				// the initial press.
				if (LastHoldDuration > m_minHoldTime)
				{
					m_lastMoveStartTime = m_lastTouchTime;
					m_lastMoveStartIdx = m_builder.SourcePoints.Count-1;

					if (m_lastMoveTime != m_initialTouchTime)
						timeForLastHoldMs = LastHoldDuration;
				}

				m_lastMoveTime = _timeNow;

				int simpPointCount = m_builder.SimplifiedPoints.Count;
				m_builder.AddPoint(_pos);

				bool isInflectionPoint = simpPointCount != m_builder.SimplifiedPoints.Count; // NOTE: reliance on how AddPoint works
				// timeForLastHoldMs holds seconds from LastHoldDuration, and -1 means no
				// qualifying hold.
				if (simpPointCount > 0 && timeForLastHoldMs > -0.01f)
				{
					if (isInflectionPoint)
						m_longestHoldAtInflection = Mathf.Max(m_longestHoldAtInflection, timeForLastHoldMs);

					else
						m_longestHoldMidLine = Mathf.Max(m_longestHoldMidLine, timeForLastHoldMs);
				}

				// module of line direction
				if (simpPointCount > 0 && isInflectionPoint)
				{
					int srcIdx = m_builder.SourcePoints.Count-1;
					GesturePointCollection simp = m_builder.SimplifiedPoints;
					simpPointCount = simp.Count;

					// Swipe tracking

					m_prevSimplifiedPointSourceIdx = m_simplifiedPointSourceIdx;
					m_simplifiedPointSourceIdx = srcIdx;

					int timeUtcMilliseconds = (int)(Time.realtimeSinceStartup * 1000.0f);
					// start and p0 are the two newest simplified points. edgeVect is the unit
					// direction of the edge just completed.
					Vector2 start = simp[simpPointCount-2];
					Vector2 p0 = simp[simpPointCount-1];
					float dl = Vector2.Distance(start, p0);
					Vector2 edgeVect = (p0-start)/dl;

					// On the first inflection m_prevEdgeVect is still zero, so angleCos is 0.
					var angleCos = Vector2.Dot(m_prevEdgeVect, edgeVect);

					// Count swipes. When an inflection is found
					// and previously none were detected then this is 
					// taken to be the first swipe, otherwise check for a swipe 'back' 
					// past the minimum angle before continuing the swipe count 
					if (m_activeSwipeCount == 0)
					{
						// A swipe sequence only starts on an edge at least 100 units long.
						if (dl >= c_minInitialSwipeLength)
						{
							m_activeSwipeCount = 1;
							m_swipeSimplifiedStartIdx = simpPointCount-2;
							m_swipeFirstPointIdx = m_prevSimplifiedPointSourceIdx;
						}
					}
					else if (angleCos < c_swipeMinInflectionAngleCos)
					{
						m_activeSwipeCount++;
						if (m_type != GestureState.Types.RepeatedSwipe)
							BeginGestureType(GestureState.Types.RepeatedSwipe, m_swipeSimplifiedStartIdx);
					}
					else
					{
						// A turn that is not sharp enough ends the sequence. Leaving RepeatedSwipe
						// restarts a plain Gesture at the start of this edge.
						m_activeSwipeCount = 0;
						if (m_type == GestureState.Types.RepeatedSwipe)
							BeginGestureType(GestureState.Types.Gesture, simpPointCount - 2);
					}

					// Start time takes the previous end time, so SwipeDuration spans the last two
					// inflections.
					m_swipeStartTime = m_swipeEndTime;
					m_swipeStartPos = start;
					m_swipeEndPos = p0;
					m_swipeEndTime = timeUtcMilliseconds;

					// Circularity tracking
					bool bFoundCircle = false;
					if (simpPointCount > 3)
					{
						// Circle detection: all points between the last two detection points
						// must be on the same side of the last inflection line as others found before
						// and must be centrifugal to the average of the enclosing points
						// so far.
						Vector2 subEdgeVect = _pos - simp[simpPointCount - 3];
						// The sign of the 2D cross product gives which side the path turns to. It
						// must match the side recorded when circle tracking last reset.
						bool bIsClockwise = (subEdgeVect.x * m_prevEdgeVect.y - subEdgeVect.y * m_prevEdgeVect.x) < 0;
						if (bIsClockwise == m_circleIsClockwise && angleCos > c_maxCircleEdgeAngleCos)
						{
							bFoundCircle = true;

							// Find until the other side, AND record points immediately before 
							// so that these can be used as the next circular motion founder:
							int i = simpPointCount - 2;
							Vector2 vectorSum = _pos;
							while(true)
							{
								// Walk back over simplified points until one lies on the other
								// side or the circle start is reached, summing points for the
								// centre.
								Vector2 edge = simp[i] - simp[i - 1];
								subEdgeVect = _pos - simp[i - 1];
								bIsClockwise = (subEdgeVect.x * edge.y - subEdgeVect.y * edge.x) < 0;
								vectorSum += simp[i];
								if (bIsClockwise != m_circleIsClockwise)
									break;
								if (--i <= m_circleSimplifiedStartIdx)
									break;
							}

							// Reaching the circle start without finding the other side leaves the
							// centre, radius and rotation count unchanged.
							if (i > m_circleSimplifiedStartIdx)
							{
								// The divisor matches the points summed: simp[i..count-2] plus
								// _pos. For example, count 8 and i 4 give 4 points.
								m_circleCentre = vectorSum/(simpPointCount-i);
								float startIdxF = i;
								float maxRadiusSq = (m_circleCentre - _pos).sqrMagnitude;
								for (i = simpPointCount - 2; i >= startIdxF; --i)
								{
									float rSq = (m_circleCentre - simp[i]).sqrMagnitude;
									// Math.Min means the radius ends as the smallest distance from
									// the centre to those points.
									maxRadiusSq = Math.Min(maxRadiusSq, rSq);
								}

								m_circleRadius = (float)Math.Sqrt(maxRadiusSq);

								// A rotation is counted once the walk-back reaches the previous
								// rotation start. Duration is the milliseconds since the last
								// counted rotation.
								if (startIdxF >= m_circleRotationStartIdx)
								{
									m_circleRotationCount++;
									if (m_type != GestureState.Types.CircularSwipe)
										BeginGestureType(GestureState.Types.CircularSwipe, Math.Max(m_circleRotationStartIdx - 1, 0));

									m_circleRotationStartIdx = simpPointCount-1;
									m_circleRotationDuration = timeUtcMilliseconds - m_circleRotationStartTime;
									m_circleRotationStartTime = timeUtcMilliseconds;
								}
							}
						}
					}

					if (bFoundCircle == false)
					{
						// We no longer have a circle
						m_circleSimplifiedStartIdx = simpPointCount - 2;
						m_circleRotationStartIdx = m_circleSimplifiedStartIdx;
						m_circleRotationCount = 0;
						m_circleRadius = 0;
						m_circleCentre = Vector2.zero;
						m_circleRotationStartTime = timeUtcMilliseconds;
						
						
						// Sets the winding a new circle must follow. At least 3 simplified points
						// are needed to measure it.
						if (simpPointCount > 2)
						{
							var subEdgeVector = _pos - simp[simpPointCount - 3];
							m_circleIsClockwise = (subEdgeVector.x * m_prevEdgeVect.y - subEdgeVector.y * m_prevEdgeVect.x) < 0;
						}
						
						if (m_type == GestureState.Types.CircularSwipe)
							BeginGestureType(GestureState.Types.Gesture, simpPointCount-2);
					}

					// Must stay last: every angle test above compares against the previous edge.
					m_prevEdgeVect = edgeVect;
				}
			}

			public void UpdateGesture(GestureSet _gestureSet, bool _usePrecedingGesture)
			{
				m_gesture = null;
				m_possibleGesture = null;

				// get point range for classification
				GestureState.Types prevType;
				int startIdx;
				int endIdx;
				// When the type has not changed, endIdx is 0, so the non-preceding path below
				// classifies from the first simplified point.
				bool haveTypeChange = GetPreviousGestureInfo(out prevType, out startIdx, out endIdx);
				Gesture.Shape shape = null;

				if (_usePrecedingGesture)
				{
					if (haveTypeChange)
						shape = m_builder.CreateShape(startIdx, endIdx, true, false);
				}
				else
					shape = m_builder.CreateShape(endIdx, m_builder.SimplifiedPoints.Count-1, true, false);
				
				if (shape != null) // otherwise started with a finger-lift event
					GestureClassifier.Classify(out m_gesture, out m_possibleGesture, shape, LastHoldDuration, _gestureSet);
			}

			// All sub-gestures start where a gesture-likeness is possible (see also last/current holds):
			// - remember data specific to last gesture type before starting a new one
			// - entering swipe primes anticipatory call to swipe handlers that persists until state 
			//   is invalidated by noticeably different motion start (timer-wise or magnitude-wise)
			private void BeginGestureType(GestureState.Types _type, int _firstSimplifiedIdx)
			{
				// It is necessary to keep the last two simplified point indices that are considered gesture starts:
				// When swipes or multi-touch motions initiate a switch then overshoots 
				// are incorporated into previous path given its greater path length
				// even if the duration is reduced accordingly. This is an accurate
				// description of the swipe action, given simplification is already taking out 
				// some of the points anyway. The second index enables full path splicing that
				// establishes the start of the current motion as the previous one, presuming the
				// previous one was of insignificant length and is hence not suitable for classification. 
				m_prevGestureType = m_type;
				// Only one previous gesture is kept. A second switch overwrites it.
				m_prevGestureStartIdx = m_gestureStartIdx;

				m_type = _type;
				m_gestureStartIdx = _firstSimplifiedIdx;
			}

			// TouchProcessor
			public enum States
			{
				InProgress,
				Completed,
				Continuous,
				Paused,
				Unknown
			}

			// members
			int m_touchID;
			bool m_isActive;
			int m_initialTouchTime;
			int m_lastMoveStartTime;
			int m_lastMoveTime;
			int m_lastTouchTime;
			int m_lastMoveStartIdx;

			// Longest hold is needed for inflections and mid-line points to distinguish gestures 
			float m_longestHoldAtInflection;
			float m_longestHoldMidLine;

			Gesture.Shape.Builder m_builder;

// State
			int m_timeStamp;
			GestureState.Types m_type = GestureState.Types.Gesture;
			States m_state;
			Gesture m_gesture;
			Gesture m_possibleGesture;
			
			float m_minHoldTime = 0.1f;
			
			GestureState.Types m_prevGestureType = GestureState.Types.Gesture;
			Vector2 m_prevEdgeVect;
			int m_gestureStartIdx;
			int m_prevGestureStartIdx;

			// Swipe tracking
			int m_activeSwipeCount;
			Vector2 m_swipeStartPos;
			Vector2 m_swipeEndPos;
			int m_swipeStartTime;
			int m_swipeEndTime;

			// These two presume only a linear increase in path points
			// - otherwise error correction is needed
			int m_swipeFirstPointIdx;
			int m_swipeSimplifiedStartIdx;
			int m_simplifiedPointSourceIdx;
			int m_prevSimplifiedPointSourceIdx;
			// circle data
			Vector2 m_circleCentre;
			float m_circleRadius;
			int m_circleRotationStartTime;
			int m_circleRotationDuration;
			bool m_circleIsClockwise;
			int m_circleSimplifiedStartIdx;
			int m_circleRotationStartIdx;
			int m_circleRotationCount;

			
			
		}

	}
	
	/**
	 * Public data for accessing one captured gesture.
	 **/ 
	public class GestureState
	{
		private const float c_flingMaxHoldTime = 0.1f;

		public struct RepeatedSwipeState
		{
			/// <summary>
			/// The state wrapper reads through to the processor on every access, so a held copy
			/// reflects later updates.
			/// </summary>
			internal RepeatedSwipeState(GestureSystem.TouchProcessor _TouchHandler)
			{
				m_TouchHandler = _TouchHandler;
			}

			public int Count
			{
				get { return m_TouchHandler.SwipeCount; }
			}
			
			public float Angle
			{
				get { return m_TouchHandler.SwipeAngle; }
			}

			public Vector2 Vector
			{
				get { return m_TouchHandler.SwipeVector; }
			}

			public Vector2 StartPos
			{
				get { return m_TouchHandler.SwipeStartPos; }
			}

			public Vector2 EndPos
			{
				get { return m_TouchHandler.SwipeEndPos; }
			}

			public float Duration
			{
				get { return m_TouchHandler.SwipeDuration; }
			}

			public float Length
			{
				get { return Vector2.Distance(StartPos, EndPos); }
			}

			private GestureSystem.TouchProcessor m_TouchHandler;
		}
		
		public struct CircularSwipeState
		{
			internal CircularSwipeState(GestureSystem.TouchProcessor _TouchHandler)
			{
				m_TouchHandler = _TouchHandler;
			}

			public Vector2 Centre
			{
				get { return m_TouchHandler.CircleCentre; }
			}

			public float Radius
			{
				get { return m_TouchHandler.CircleRadius; }
			}

			public bool IsClockwise
			{
				get { return m_TouchHandler.CircleIsClockwise; }
			}

			public int RotationCount
			{
				get { return m_TouchHandler.CircleRotationCount; }
			}

			public int RotationDuration
			{
				get { return m_TouchHandler.CircleRotationDuration; }
			}

			private GestureSystem.TouchProcessor m_TouchHandler;
		}
		
		public enum Types
		{
			None = 0,
			Gesture,
			Touch,
			RepeatedSwipe,
			CircularSwipe,
		}

		/// <summary>
		/// All properties read the processor live, so values keep changing until the touch
		/// completes.
		/// </summary>
		internal GestureState(GestureSystem.TouchProcessor _TouchHandler)
		{
			m_TouchHandler = _TouchHandler;
		}

		public int TouchID
		{
			get
			{
				return m_TouchHandler.TouchID;
			}
		}

		public Gesture Gesture
		{
			get
			{
				return m_TouchHandler.Gesture;
			}
		}

		public Gesture PossibleGesture
		{
			get { return m_TouchHandler.PossibleGesture; }
		}

		public bool IsActive
		{
			get { return m_TouchHandler.IsActive;  }
		}

		public bool IsFling
		{
			// A fling is a lifted touch whose last pause was under 0.1 s, meaning it was still
			// moving when released.
			get { return IsActive == false && HoldTime < c_flingMaxHoldTime ;  }
		}

		public Types Type
		{
			get
			{
				// Touch is reported only after lift, with one simplified point, when first and
				// last raw points are at most 30 units apart (squared, 900).
				if (IsActive == false
					&& Builder.SimplifiedPoints.Count == 1
					&& (Builder.Points[0] - Builder.Points[Builder.Points.Count-1]).sqrMagnitude <= GestureSystem.c_maxTouchLength*GestureSystem.c_maxTouchLength)
					return Types.Touch;

				return m_TouchHandler.Type;
			}
		}

		internal bool IsCaptured
		{
			get { return m_isCaptured; }
		}

		public void Capture()
		{
			m_isCaptured = true;
		}

		public Vector2 UnfilteredTouchPosition
		{
			get { return Builder.UnfilteredPosition; }
		}
		
		public Vector2 TouchPosition
		{
			get { return Builder.EndPosition; }
		}

		public float HoldTime
		{
			get
			{
				return m_TouchHandler.LastHoldDuration;
			}
		}

		public float TouchDuration
		{
			get
			{
				return m_TouchHandler.TouchDuration;
			}
		}

		public float LastMoveDuration
		{
			get
			{
				return m_TouchHandler.LastMoveDuration;
			}
		}

		public Vector2 LastMoveVector
		{
			get
			{
				return m_TouchHandler.LastMoveVector;
			}
		}

		public int LastMoveStartIdx
		{
			get
			{
				return m_TouchHandler.LastMoveStartIdx;
			}
		}

		public float LongestHoldAtInflection
		{
			get
			{
				return m_TouchHandler.LongestHoldAtInflection;
			}
		}

		public float LongestHoldMidLine
		{
			get
			{
				return m_TouchHandler.LongestHoldMidLine;
			}
		}

		/// <summary>
		/// Uses Type rather than the processor's type, so a lifted short touch gives null.
		/// </summary>
		public RepeatedSwipeState? RepeatedSwipe
		{
			get { return
					Type == Types.RepeatedSwipe
					? new RepeatedSwipeState(m_TouchHandler)
					: (RepeatedSwipeState?)null; }
		}

		public CircularSwipeState? CircularSwipe
		{
			get { return
					Type == Types.CircularSwipe
					? new CircularSwipeState(m_TouchHandler)
					: (CircularSwipeState?)null; }
		}

		// A privileged-to-package view of the touch points
		// for debugging and visualisation purposes
		public GesturePointCollection TouchPoints
		{
			get { return Builder.SourcePoints; }
		}
		
		public GesturePointCollection SimplifiedPoints
		{
			get { return Builder.SimplifiedPoints; }
		}
	

		public Gesture.Shape.Builder Builder
		{
			get { return m_TouchHandler.Builder; }
		}

		// internal
		GestureSystem.TouchProcessor m_TouchHandler;
		bool m_isCaptured;


	}
	
}
