/*
 * Plays named animation sequences through an AnimationQueue. Each AnimSequence lists clips with an
 * optional loop point, plus transitions that name an intermediate sequence to play before a given
 * destination. Each AnimSequenceInstance tracks one request's state. AnimSequencePlayer keeps a
 * stack of requests; on each Update it starts the top request, either directly or through the
 * playing sequence's transition, by running AnimSequence.Run as a coroutine on the queue.
 * Sequences index themselves by name lazily, so OnSceneStart must run after they are loaded to
 * resolve transition links, and OnSceneEnd empties the index.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace GameCodeShared
{
	[System.Serializable]
	public class AnimSequenceTransition
	{
		/// <summary>
		/// destSequence names the requested target and runThisNext the sequence played on the way
		/// to it. ResolveLinks turns both names into objects.
		/// </summary>
		public string destSequence;
		public string runThisNext;
		
		AnimSequence m_dest;
		AnimSequence m_runNext;

		public void ResolveLinks()
		{
			if (destSequence != null && destSequence != string.Empty)
			{
				m_dest = AnimSequence.ResolveLink(destSequence);
			}

			if (runThisNext != null && runThisNext != string.Empty)
			{
				m_runNext = AnimSequence.ResolveLink(runThisNext);
			}
		}

		/// <summary>
		/// Returns the intermediate only when _dest is this transition's resolved target. Returns
		/// null when the links are unresolved or runThisNext is empty.
		/// </summary>
		public AnimSequence TryTransition(AnimSequence _dest)
		{
			if (m_dest == _dest)
			{
				return m_runNext;
			}
			else
			{
				return null;
			}
		}
	}

	[System.Serializable]
	public class AnimSequenceItem
	{
		public string name;
		public bool repositionAtEnd = false;
		public bool preventTransitions = false;
		public bool signalOnStart = false;
	}

	public class AnimSequenceInstance
	{
		public AnimSequence sequence;
		public bool requested = false;
		public AnimSequenceState state = AnimSequenceState.Pending;
		public bool signal = false;
		/// <summary>
		/// Set when this instance is an intermediate played on the way to another request; Run
		/// copies its signal onward.
		/// </summary>
		public AnimSequenceInstance transitioningTo = null;
		
		public AnimSequenceInstance(AnimSequence _seq, AnimSequenceInstance _transitioningTo)
		{
			sequence = _seq;
			transitioningTo = _transitioningTo;
		}
	}

	[System.Serializable]
	public class AnimSequence
	{
		private static Dictionary<string, AnimSequence> s_all = new Dictionary<string, AnimSequence>();

		private static List<System.WeakReference> s_toBeIndexed = new List<System.WeakReference>();

		/// <summary>
		/// Only a weak reference is queued, because name is still unset while the constructor runs.
		/// Indexing waits for EnsureAllIndexed, and sequences collected before then are dropped.
		/// </summary>
		public AnimSequence()
		{
			s_toBeIndexed.Add(new System.WeakReference(this));
		}
		
		private static void EnsureAllIndexed()
		{
			if (s_toBeIndexed.Count > 0)
			{
				foreach (System.WeakReference r in s_toBeIndexed)
				{
					AnimSequence seq = r.Target as AnimSequence;
					if (seq != null)
					{
						// Unnamed sequences are not indexed. With duplicate names, the last one
						// indexed wins.
						if (seq.name != null && seq.name != string.Empty)
						{
							s_all[seq.name] = seq;
						}
					}
				}
				
				s_toBeIndexed.Clear();
			}
		}

		/// <summary>
		/// Returns null for an empty name or for a name with no indexed sequence.
		/// </summary>
		public static AnimSequence ResolveLink(string _name)
		{
			EnsureAllIndexed();
			if (_name == null || _name == string.Empty) return null;
			
			AnimSequence seq;
			s_all.TryGetValue(_name, out seq);
			return seq;
		}

		public static void OnSceneStart()
		{
			EnsureAllIndexed();
			foreach (AnimSequence seq in s_all.Values)
			{
				if (seq.transitions != null)
				{
					foreach (AnimSequenceTransition tran in seq.transitions)
					{
						tran.ResolveLinks();
					}
				}
			}
		}

		public static void OnSceneEnd()
		{
			s_all.Clear();
		}
		
		public string name;
		public Vector3 SRBPosition;
		public Vector3 SRBRotation;
		public AnimSequenceItem[] anims;
		public AnimSequenceTransition[] transitions;
		public int loopPoint = -1;
		
		private AnimSequenceInstance m_curInst;
		private int m_seqPos = -1;
		private int m_runId = 0;

		/// <summary>
		/// Each new id stops any earlier Run of this sequence at its next check, since every wait
		/// loop compares its _runId with m_runId.
		/// </summary>
		public int GetNextRunId()
		{
			return ++m_runId;
		}

		public IEnumerator Run(AnimSequenceInstance _instance, AnimationQueue _queue, Vector3 _startingPos, Quaternion _startingRot, bool _queueFirst, int _runId)
		{
			// Only a current instance that has not yet started is run.
			if (_runId != m_runId || _instance.state != AnimSequenceState.Pending)
			{
				yield break;
			}

			m_curInst = _instance;
			m_seqPos = -1;
			int idx = 0;
			bool justRepositioned = false;
			QueuedAnimation nextAnim = null;
			bool playedSinceLoop = false;
			// The loop ends when the last clip is passed with loopPoint at its default of -1. With
			// three clips and loopPoint 1 the order is 0, 1, 2, 1, 2 and so on. With loopPoint 2
			// it is 0, 1, then clip 2 is queued as a looping clip and the instance becomes
			// Looping.
			while (idx >= 0 && idx < anims.Length)
			{
				bool loopNextAnim = (((idx == anims.Length - 1) && (loopPoint == idx)));
				if (anims[idx].name != null && anims[idx].name != string.Empty)
				{
					const float kDefaultTransitionTime = 0.3f;
					// No cross-fade right after a queued reposition, so the jump is not blended.
					float crossFadeTime = (justRepositioned ? 0.0f : kDefaultTransitionTime);
					// The first clip cuts in at once unless the caller asked it to wait behind the
					// current clip. Later clips are queued.
					if (_instance.state != AnimSequenceState.Playing && !_queueFirst)
					{
						nextAnim = _queue.PlayAnimNow(anims[idx].name, crossFadeTime, loopNextAnim);
					}
					else
					{
						nextAnim = _queue.QueueAnim(anims[idx].name, crossFadeTime, loopNextAnim);
					}

					if (nextAnim != null)
					{
						justRepositioned = false;
						// The target is the starting position plus SRBPosition rotated by the
						// starting rotation. A clip with the same name plus an 'Origin' suffix
						// carries the motion; otherwise position and rotation are queued directly.
						if (anims[idx].repositionAtEnd)
						{
							Quaternion rot = Quaternion.Euler(SRBRotation);
							string motionAnimName = anims[idx].name + "Origin";
							if (_queue.ContainsAnim(motionAnimName))
							{
								_queue.AddMotionToAnim(nextAnim, motionAnimName, _startingPos + (_startingRot * SRBPosition), _startingRot * rot);
							}
							else
							{
								_queue.QueuePosition(_startingPos + (_startingRot * SRBPosition));
								_queue.QueueRotation(_startingRot * rot);
								justRepositioned = true;
							}
						}
						
						// Waits for the clip to start. A change of instance state meanwhile, such
						// as Replaced set by TryTransition, means another sequence has taken over.
						AnimSequenceState waitingState = _instance.state;
						while (nextAnim.state < QueuedAnimState.Playing && _instance.state == waitingState && _runId == m_runId)
						{
							yield return null;
						}
						
						if (_runId != m_runId)
						{
							yield break;
						}
						
						if (nextAnim.state != QueuedAnimState.Playing || _instance.state != waitingState)
						{
							// other transition has taken over
							break;
						}
						
						_instance.state = AnimSequenceState.Playing;
						_instance.signal = anims[idx].signalOnStart;
						if (_instance.transitioningTo != null)
						{
							// _instance can get trashed by external state changes
							// so just make sure this is set
							_instance.transitioningTo.signal = _instance.signal;
						}
						// m_seqPos stays -1 while the clip blends in, so TryTransition refuses to
						// leave mid-blend.
						m_seqPos = -1;
				
						// wait until sequence is finished, or until weight has ramped to 1
						while (nextAnim.state == QueuedAnimState.Playing && nextAnim.weight < 1.0f && _instance.state == AnimSequenceState.Playing && _runId == m_runId)
						{
							yield return null;
						}
						
						if (_runId != m_runId)
						{
							yield break;
						}
						
						if (nextAnim.state != QueuedAnimState.Playing || _instance.state != AnimSequenceState.Playing)
						{
							// other transition has taken over
							break;
						}

						m_seqPos = idx;
						playedSinceLoop = true;
					}
				}

				if (loopNextAnim)
				{
					_instance.state = AnimSequenceState.Looping;
					
					// looping sequences don't become frozen
					break;
				}
				else
				{
					// next item in sequence...
					idx++;
					if (idx >= anims.Length)
					{
						// Ends the run, rather than looping forever, when no clip since the loop
						// point could be played.
						if (!playedSinceLoop)
						{
							break;
						}
						playedSinceLoop = false;
						idx = loopPoint;
					}
				}
			}

			// A run that is neither looping nor replaced waits for its last clip to reach its end,
			// then becomes Frozen.
			if (_instance.state == AnimSequenceState.Playing)
			{
				while (nextAnim != null && _runId == m_runId && nextAnim.state == QueuedAnimState.Playing && nextAnim.normalizedTime < 1.0f)
				{
					yield return null;
				}
				
				if (_runId != m_runId)
				{
					yield break;
				}
				
				_instance.state = AnimSequenceState.Frozen;
			}

			// Unless superseded, each path waits until the last clip is trashed before reporting
			// Finished; with no clip played it finishes at once.
			while (nextAnim != null && _runId == m_runId && (nextAnim.state < QueuedAnimState.Trashed))
			{
				yield return null;
			}
			
			if (_runId != m_runId)
			{
				yield break;
			}

			_instance.state = AnimSequenceState.Finished;
			m_curInst = null;
			m_seqPos = -1;
		}

		public void ApplyTransformNow(AnimationQueue _queue, Vector3 _startingPos, Quaternion _startingRot)
		{
			Quaternion rot = Quaternion.Euler(SRBRotation);
			_queue.QueuePosition(_startingPos + (_startingRot * SRBPosition));
			_queue.QueueRotation(_startingRot * rot);
		}

		/// <summary>
		/// Returns the sequence to play in order to reach _dest, or null if none applies now.
		/// Transitions are refused before the instance plays, during a blend, and while a
		/// reposition or no-transition clip is still Playing. Once Frozen they are allowed, but
		/// _queue tells the caller to queue behind the current clip.
		/// </summary>
		public AnimSequence TryTransition(AnimSequence _dest, out bool _queue)
		{
			_queue = false;

			if (m_curInst == null || m_curInst.state < AnimSequenceState.Playing || m_seqPos < 0)
			{
				return null;
			}
			
			if (anims[m_seqPos].repositionAtEnd || anims[m_seqPos].preventTransitions)
			{
				if (m_curInst.state == AnimSequenceState.Playing)
				{
					return null;
				}
				else if (m_curInst.state == AnimSequenceState.Frozen)
				{
					_queue = true;
				}
			}
			
			if (transitions != null)
			{
				foreach (AnimSequenceTransition t in transitions)
				{
					AnimSequence newSeq = t.TryTransition(_dest);
					if (newSeq != null)
					{
						// Marking the instance Replaced makes its Run coroutine break out of its
						// wait loops.
						m_curInst.state = AnimSequenceState.Replaced;
						return newSeq;
					}
				}
			}
			
			return null;
		}
	}

	public class AnimSequencePlayer
	{
		private AnimationQueue m_queue;
		private Vector3 m_startingPos;
		private Quaternion m_startingRot;
		private Stack<AnimSequenceInstance> m_requests = new Stack<AnimSequenceInstance>();
		private AnimSequenceInstance m_playingNow;
		private AnimSequenceInstance m_playingNext;

		public AnimSequencePlayer( AnimationQueue _queue )
		{
			m_queue = _queue;

			// Sequence offsets are relative to the cub's original position when CubUtils is
			// present. Otherwise they are relative to the queue's position at construction.
			CubUtils cubUtils = _queue.GetComponent<CubUtils>();
			if (cubUtils != null)
			{
				m_startingPos = cubUtils.originalCubPos;
			}
			else
			{
				m_startingPos = m_queue.transform.position;
			}

			m_startingRot = m_queue.transform.rotation;
		}

		/// <summary>
		/// Clears the whole stack first; pending requests popped this way are marked Finished.
		/// </summary>
		public AnimSequenceInstance SwitchTo( AnimSequence _seq )
		{
			while (m_requests.Count > 0)
			{
				Pop(m_requests.Peek());
			}
			
			return Push(_seq);
		}

		public AnimSequenceInstance Push(AnimSequence _to)
		{
			if (_to != null)
			{
				AnimSequenceInstance inst = new AnimSequenceInstance(_to, null);
				m_requests.Push(inst);
				return inst;
			}
			
			return null;
		}

		/// <summary>
		/// Pop removes _current only if it is on top; the replacement is pushed either way.
		/// </summary>
		public AnimSequenceInstance ReplaceCurrent(AnimSequenceInstance _current, AnimSequence _replacement)
		{
			if (_replacement != null && _current != null)
			{
				Pop(_current);
				
				AnimSequenceInstance inst = new AnimSequenceInstance(_replacement, null);
				m_requests.Push(inst);
				return inst;
			}
			
			return null;
		}
		
		/// <summary>
		/// Only the top request is removed, and only if it is _toReplace. A popped request that
		/// never started is marked Finished, so anything waiting on it stops; a started one is left
		/// for its Run to finish.
		/// </summary>
		public void Pop( AnimSequenceInstance _toReplace )
		{
			if (m_requests.Count > 0 && _toReplace != null && m_requests.Peek() == _toReplace)
			{
				AnimSequenceInstance seqInst = m_requests.Pop();
				if (seqInst.state == AnimSequenceState.Pending)
				{
					seqInst.state = AnimSequenceState.Finished;
				}
			}
		}
		
		/// <summary>
		/// With nothing playing, the request starts directly. Otherwise the playing sequence picks
		/// the route: either the request itself, played directly, or an intermediate, played with
		/// the request kept in m_playingNext. Returns false when no route exists, so the request
		/// waits on the stack and is retried next frame.
		/// </summary>
		bool TryTransition(AnimSequenceInstance _newSeq)
		{
			if (m_playingNow != null)
			{
				bool queueFirst;
				AnimSequence transitionSeq = m_playingNow.sequence.TryTransition(_newSeq.sequence, out queueFirst);
				if (transitionSeq != null)
				{
					if (transitionSeq == _newSeq.sequence)
					{
						m_playingNext = null;
						m_playingNow = _newSeq;
					}
					else
					{
						m_playingNext = _newSeq;
						m_playingNow = new AnimSequenceInstance(transitionSeq, _newSeq);
					}
					
					m_playingNow.state = AnimSequenceState.Pending;
					// Each start takes a fresh run id, so older runs of the same sequence stop.
					m_queue.StartCoroutine(m_playingNow.sequence.Run(m_playingNow, m_queue, m_startingPos, m_startingRot, queueFirst, m_playingNow.sequence.GetNextRunId()));
					return true;
				}
			}
			else
			{
				m_playingNow = _newSeq;
				m_playingNext = null;
				m_playingNow.state = AnimSequenceState.Pending;
				m_queue.StartCoroutine(m_playingNow.sequence.Run(m_playingNow, m_queue, m_startingPos, m_startingRot, false, m_playingNow.sequence.GetNextRunId()));
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Called once per frame. A finished instance is dropped first, so the next request can
		/// start directly without needing a transition.
		/// </summary>
		public void Update()
		{
			if (m_playingNow != null && m_playingNow.state == AnimSequenceState.Finished) 
			{ 
				m_playingNow = null; 
			}
			
			AnimSequenceInstance seqToPlay = null;
			if (m_requests.Count > 0 ) 
			{ 
				seqToPlay = m_requests.Peek(); 
			}
			
			bool transitioning = false;
			
			if (seqToPlay != null && m_playingNow != seqToPlay)
			{
				transitioning = TryTransition(seqToPlay);
			}
			
			// An intermediate's destination is retried after the top request, so the route
			// continues once the intermediate allows a transition.
			if (!transitioning && m_playingNext != null && m_playingNow != m_playingNext)
			{
				transitioning = TryTransition(m_playingNext);
			}
			
			// Requests are popped once they reach any state other than Pending, Playing or
			// Looping. This leaves a looping sequence on the stack and exposes the request beneath
			// a finished one shot.
			if (!transitioning && m_playingNow != null && m_playingNow == seqToPlay && 
			    m_playingNow.state != AnimSequenceState.Pending &&
			    m_playingNow.state != AnimSequenceState.Playing &&
			    m_playingNow.state != AnimSequenceState.Looping)
			{
				Pop(seqToPlay);
			}
		}
	}
}
