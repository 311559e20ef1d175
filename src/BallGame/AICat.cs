/*
 * Moves one cat between numbered spots around the arena, using the animation helpers it inherits.
 * SetMoveInfo and SetStartPos prepare it. MoveTo looks up the Movement from the current index to
 * the requested one, starts one of its animations, and queues the destination position and an idle
 * behind it. PostAnimUpdate, run each frame, ends the move when that animation finishes, or when a
 * one-second placeholder timer runs out if no animation could be played. Only then does it commit
 * the destination index and position. While a move is underway, the position queries blend source
 * and destination.
 */
using System;
using UnityEngine;

namespace BallGame
{
    public class AICat : AnimatedCat
    {
        // Movement
        private MovementInfo m_movementInfo = null;
        /// <summary>
        /// Index the cat is committed to; it changes only when PostAnimUpdate sees a move finish.
        /// </summary>
        private uint m_posIdx = 0;
        /// <summary>
        /// Target of the move in progress; equal to m_posIdx while the cat is still.
        /// </summary>
        private uint m_dstIdx = 0;
        /// <summary>
        /// World position of m_posIdx, refreshed by ForceToCurrentPosition and at the end of each
        /// move.
        /// </summary>
        private Vector3 m_position;
        /// <summary>
        /// Which of the current movement's animations was picked; MoveTo chooses it at random.
        /// </summary>
        private uint m_movementIdx = 0;
        /// <summary>
        /// Non-null from a successful MoveTo until PostAnimUpdate completes the move, which is what
        /// Busy reports.
        /// </summary>
        private Movement m_curMovement = null;


        // Animation
        private float m_animPlaceHolderDummy = 0f;
        /// <summary>
        /// Handle of the move animation; null when the chosen animation does not exist, which hands
        /// completion over to the placeholder timer.
        /// </summary>
        private QueuedAnimation m_movementHandle;


        /// <summary>
        /// Clears movement state but leaves m_position and the animation handle as they were.
        /// </summary>
        public void Reset()
        {
            m_movementInfo = null;
            m_posIdx = 0;
            m_dstIdx = 0;
            m_movementIdx = 0;
            m_curMovement = null;
        }


        /// <summary>
        /// Starts animation _idx of _movement with a 0.1 fade, replacing any pending animations,
        /// and an index past the array leaves the handle untouched. A missing animation nulls the
        /// handle, which PostAnimUpdate then reads as Invalid.
        /// </summary>
        private void PlayMovement(Movement _movement, uint _idx, bool _immediately)
        {
            if (_movement.m_anims != null && _idx < _movement.m_anims.Length)
            {
                if (AnimExists(_movement.m_anims[_idx]))
                {
                    m_movementHandle = PlayAnimation(_movement.m_anims[_idx], 0.1f, _immediately);
                }
                else
                {
                    m_movementHandle = null;
                }
                Console.WriteLine("Cat playing " + _movement.m_anims[_idx]);
            }
        }


        /// <summary>
        /// Calls Reset first so that no move planned against the previous table survives the swap.
        /// </summary>
        public void SetMoveInfo(MovementInfo _arena)
        {
            Reset();

            m_movementInfo = _arena;
        }


        public void SetStartPos(uint _initalPositionIdx)
        {
            // Clamps into the hexagon index range, so for example 99 becomes MAX. Source and
            // destination both start there, so the cat is not moving. m_position is not set here;
            // ForceToCurrentPosition does that.
            uint initalPositionIdx = (uint)Mathf.Clamp((int)_initalPositionIdx, (int)GameCodeShared.HexagonPositionIndex.MIN, (int)GameCodeShared.HexagonPositionIndex.MAX);
            m_posIdx = initalPositionIdx;
            m_dstIdx = initalPositionIdx;
            m_movementIdx = 0;
            m_animPlaceHolderDummy = 0;
        }


        /// <summary>
        /// Needs m_movementInfo and m_posIdx set; snaps both the stored position and the player's
        /// transform to that index.
        /// </summary>
        public void ForceToCurrentPosition()
        {
            m_position = m_movementInfo.GetCatPos(m_posIdx);
            ForcePosition(m_position);
        }


        /// <summary>
        /// Checks every ordered pair of distinct indices, skips pairs with no movement, and writes
        /// each animation name the player lacks to the debug output.
        /// </summary>
        public void TestAllMovement()
        {
            for (uint srcIdx = (uint)GameCodeShared.HexagonPositionIndex.MIN; srcIdx <= (uint)GameCodeShared.HexagonPositionIndex.MAX; ++srcIdx)
            {
                for (uint dstIdx = (uint)GameCodeShared.HexagonPositionIndex.MIN; dstIdx <= (uint)GameCodeShared.HexagonPositionIndex.MAX; ++dstIdx)
                {
                    if (srcIdx != dstIdx)
                    {
                        bool hadAtLeastOneValid = false;
                        string movementName = String.Format("Move {0} to {1}", srcIdx, dstIdx);

                        var movement = m_movementInfo.GetCatMovement(srcIdx, dstIdx);
                        if (movement != null)
                        {
                            foreach (string anim in movement.m_anims)
                            {
                                if (AnimExists(anim))
                                {
                                    hadAtLeastOneValid = true;
                                }
                                else
                                {
                                    string message = String.Format("{0} failed to find anim: {1}", movementName, anim);
                                    System.Diagnostics.Debug.WriteLine(message);
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when the cat is already at _idx or when a move starts, and false when no
        /// movement is defined for the pair. The source is m_posIdx, not m_dstIdx, so calling this
        /// again mid-move plans from the spot the cat is leaving.
        /// </summary>
        public bool MoveTo(uint _idx, bool _immediately)
        {
            if (_idx == m_posIdx)
            {
                return true;
            }

            m_curMovement = m_movementInfo.GetCatMovement(m_posIdx, _idx);

            if (m_curMovement != null)
            {
                // Restarts the one-second fallback timer that ends the move if no animation handle
                // comes back.
                m_animPlaceHolderDummy = 1f;
                m_movementIdx = 0;
                if (m_curMovement.m_anims != null)
                {
                    // Picks one of the movement's animations uniformly, for example 0 or 1 from a
                    // two-entry array.
                    m_movementIdx = (uint)m_random.Next(0, m_curMovement.m_anims.Length);
                }
                m_dstIdx = _idx;
                // Order matters: PlayMovement clears pending animations, so the destination and
                // the idle must be queued after it or they would be dropped.
                PlayMovement(m_curMovement, m_movementIdx, _immediately);
                QueuePosition(m_movementInfo.GetCatPos(m_dstIdx));
                // This idle becomes the handle NewAnimRequired watches, so no extra idle starts
                // while it is pending.
                QueueAnimation(NextIdle(), 0f);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Uses the first animation of the move from index 0 to the current index when the player
        /// has it, otherwise the name StartingGame.
        /// </summary>
        public string GetStartingAnimation()
        {
            string animName = "StartingGame";

            Movement movement = m_movementInfo.GetCatMovement(0, m_posIdx);

            if (movement != null && movement.m_anims != null)
            {
                if (AnimExists(movement.m_anims[0]))
                {
                    animName = movement.m_anims[0];
                }
            }

            return animName;
        }


        public bool Busy()
        {
            if (m_curMovement == null)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Meant to run once per frame, because the placeholder timer falls by Time.deltaTime on
        /// every call, even when the cat is idle. A move ends when its animation is Finished, or,
        /// for an Invalid or null handle, once the timer reaches zero. Only then do the index and
        /// the position jump to the destination.
        /// </summary>
        public virtual void PostAnimUpdate()
        {
            m_animPlaceHolderDummy -= Time.deltaTime;

            if (m_curMovement != null)
            {
                QueuedAnimState animState = GetAnimState(m_movementHandle);

                if (animState == QueuedAnimState.Finished ||
                    (animState == QueuedAnimState.Invalid &&
                     m_animPlaceHolderDummy <= 0f))
                {
                    m_curMovement = null;

                    m_posIdx = m_dstIdx;
                    m_position = m_movementInfo.GetCatPos(m_posIdx);
                }
            }


            // Starts a random idle when the tracked animation is missing, done, or within 2/30 s
            // of its end.
            if (NewAnimRequired())
            {
                PlayAnimation(NextIdle(), 0.1f, false);
            }
        }


        public uint GetCurCatPosIdx()
        {
            return m_posIdx;
        }

        public Vector3 GetCurCatPos()
        {
            return m_position;
        }

        /// <summary>
        /// Returns a position only while moving without a usable animation handle, and null
        /// otherwise. The timer weights the source, so 0.25 gives 25% source and 75% destination.
        /// </summary>
        public Vector3? GetForcedCatPos()
        {
            if (m_posIdx != m_dstIdx &&
                GetAnimState(m_movementHandle) == QueuedAnimState.Invalid)
            {
                float blend = m_animPlaceHolderDummy;

                return (m_position * blend) + (m_movementInfo.GetCatPos(m_dstIdx) * (1f - blend));
            }

            return null;
        }


        /// <summary>
        /// When still, returns the settled position. Otherwise it blends toward the destination by
        /// GetAnimPropThrough of the move handle: 0 while pending, the normalised time while
        /// playing, 1 afterwards. With no handle, the placeholder timer value is used as that
        /// blend.
        /// </summary>
        public Vector3 GetApproxCatVisPos()
        {
            if (m_posIdx == m_dstIdx)
            {
                return m_position;
            }

            float dummyBlend = m_animPlaceHolderDummy;
            if (m_movementHandle != null)
            {
                dummyBlend = GetAnimPropThrough(m_movementHandle);
            }
            float normalBlend = 1f - dummyBlend;

            return (m_position * normalBlend) + (m_movementInfo.GetCatPos(m_dstIdx) * dummyBlend);
        }
    }
}
