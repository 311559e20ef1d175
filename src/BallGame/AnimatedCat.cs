/*
 * Wraps an AnimationQueue with the animation helpers a cat needs: existence checks, playing or
 * queuing by name or by random pick from a list, state and progress queries, and random idles.
 * SetAnimationPlayer must come first, since most methods reach the player without a null check.
 * m_myAnim holds the latest animation started or queued, and NewAnimRequired reads it to decide
 * when the next idle is due. One System.Random serves every random pick, including those AICat
 * makes.
 */
using System;
using UnityEngine;

namespace BallGame
{
    public class AnimatedCat
    {
        // Animations
        private AnimationQueue m_myAnimPlayer = null;
        /// <summary>
        /// Latest handle returned by the player; every successful Play or Queue call overwrites it.
        /// </summary>
        private QueuedAnimation m_myAnim = null;

        // Animation names
        private string[] m_idles;

        // Random Number Generator
        public System.Random m_random = new System.Random();


        /// <summary>
        /// Forward and right axes of the player's transform.
        /// </summary>
        public Vector3 FVector { get { return m_myAnimPlayer.transform.forward; } }
        public Vector3 RVector { get { return m_myAnimPlayer.transform.right; } }


        /// <summary>
        /// Stores the player and the idle names, then starts a random idle at once with no fade if
        /// idles were given; with null idles nothing plays.
        /// </summary>
        public void SetAnimationPlayer(AnimationQueue _player, string[] _idles)
        {
            m_myAnimPlayer = _player;
            m_idles = _idles;


            if (m_idles != null)
            {
                PlayAnimation(NextIdle(), 0f, true);
            }
        }


        public bool AnimExists(string _anim)
        {
            return m_myAnimPlayer.ContainsAnim(_anim);
        }
        /// <summary>
        /// Appends to the player's queue without clearing it; an unknown name returns null and
        /// leaves m_myAnim unchanged.
        /// </summary>
        public QueuedAnimation QueueAnimation(string _anim, float _fadeIn)
        {
            if (AnimExists(_anim))
            {
                m_myAnim = m_myAnimPlayer.QueueAnim(_anim, _fadeIn);
                return m_myAnim;
            }
            return null;
        }

        /// <summary>
        /// Queues one name picked uniformly at random and logs its index and name when it is
        /// missing; a null or empty array returns null.
        /// </summary>
        public QueuedAnimation QueueAnimation(string[] _anims, float _fadeIn)
        {
            if (_anims != null && _anims.Length > 0)
            {
                int randomAnim = m_random.Next(0, _anims.Length);


                QueuedAnimation animHandle = QueueAnimation(_anims[randomAnim], _fadeIn);
                if (animHandle == null)
                {
                    string message = String.Format("Unable to play animation {0} : {1}", randomAnim, _anims[randomAnim]);
                    Console.WriteLine(message);
                }

                return animHandle;
            }

            return null;
        }


        public void QueuePosition(Vector3 _pos)
        {
            m_myAnimPlayer.QueuePosition(_pos);
        }


        /// <summary>
        /// Moves the transform directly, and does nothing before SetAnimationPlayer.
        /// </summary>
        public void ForcePosition(Vector3 _pos)
        {
            if (m_myAnimPlayer != null)
            {
                m_myAnimPlayer.transform.position = _pos;
            }
        }


        /// <summary>
        /// Drops everything pending, then either starts _anim now or queues it after the current
        /// one, depending on _forceNow.
        /// </summary>
        public QueuedAnimation PlayAnimation(string _anim, float _fadeIn, bool _forceNow)
        {
            if (AnimExists(_anim))
            {
                m_myAnimPlayer.ClearPendingAnims();
                if (_forceNow) { m_myAnim = m_myAnimPlayer.PlayAnimNow(_anim, _fadeIn); }
                else { m_myAnim = m_myAnimPlayer.QueueAnim(_anim, _fadeIn); }
                return m_myAnim;
            }
            return null;
        }


        /// <summary>
        /// Same random pick as the queuing overload, but goes through PlayAnimation, so pending
        /// entries are cleared.
        /// </summary>
        public QueuedAnimation PlayAnimation(string[] _anims, float _fadeIn, bool _forceNow)
        {
            if (_anims != null && _anims.Length > 0)
            {
                int randomAnim = m_random.Next(0, _anims.Length);


                QueuedAnimation animHandle = PlayAnimation(_anims[randomAnim], _fadeIn, _forceNow);
                if (animHandle == null)
                {
                    string message = String.Format("Unable to play animation {0} : {1}", randomAnim, _anims[randomAnim]);
                    Console.WriteLine(message);
                }

                return animHandle;
            }

            return null;
        }


        /// <summary>
        /// A null handle reads as Invalid, which callers treat as no animation.
        /// </summary>
        public QueuedAnimState GetAnimState(QueuedAnimation _handle)
        {
            return (_handle != null) ? _handle.state : QueuedAnimState.Invalid;
        }


        public QueuedAnimState GetAnimState()
        {
            return GetAnimState(m_myAnim);
        }


        /// <summary>
        /// Progress from 0 to 1: 0 while pending, the normalised time while playing, and 1 for
        /// finished, invalid or null handles.
        /// </summary>
        public float GetAnimPropThrough(QueuedAnimation _handle)
        {
            QueuedAnimState animState = GetAnimState(_handle);

            switch (animState)
            {
                case QueuedAnimState.Pending:
                    return 0f;
                case QueuedAnimState.Playing:
                    return _handle.normalizedTime;
                default:
                    return 1f;
            }
        }


        /// <summary>
        /// Starts true, so Finished, Invalid and a null handle all ask for a new animation; only
        /// Pending, and Playing with time still left, say no.
        /// </summary>
        protected bool NewAnimRequired()
        {
            bool needNewAnim = true;

            QueuedAnimState animState = GetAnimState(m_myAnim);
            switch (animState)
            {
                case QueuedAnimState.Pending:
                    needNewAnim = false;
                    break;

                case QueuedAnimState.Playing:
                    // Remaining seconds are (1 - normalisedTime) * length. For example, length 2
                    // and normalisedTime 0.97 leave 0.06 s, which is under 2/30 (about 0.067), so
                    // a new animation is needed.
                    float normalizedTime = 1f - m_myAnim.normalizedTime;
                    needNewAnim = ((normalizedTime * m_myAnim.length) < 2f / 30.0f);
                    break;
            }

            return needNewAnim;
        }


        /// <summary>
        /// Requires a non-null, non-empty m_idles and picks one uniformly.
        /// </summary>
        public string NextIdle()
        {
            int randomInt = m_random.Next(0, m_idles.Length);
            return m_idles[randomInt];
        }
    }
}
