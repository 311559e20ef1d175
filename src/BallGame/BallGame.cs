/*
 * Holds the shared ball-game setup. It builds the MovementInfo, hands it to the AICat, wires the
 * gesture set into the gesture system, and plays sounds through one AudioSource. SetupGame must
 * run before SetupCatAnims, which reads the ready animations from the MovementInfo that SetupGame
 * creates. PostAnimAdvance forwards the per-frame cat update, and GameSetup pairs an unlockable
 * item ID with a scene object.
 */
using System;
using UnityEngine;
using GestureLib;
using Utils;


namespace BallGame
{
    // For serialization
    [System.Serializable]
    public class GameSetup
    {
        public GameCodeShared.UnlockableItemID m_unlockableID;
        public GameObject m_gameObject;
    }


    // Base
    public class BaseBallGame
    {
        // Configuration Path
        protected static string s_configPath = "BallGame/";
        /// <summary>
        /// Prefix for configuration files; MovementInfo joins it with Movements.xml to get
        /// BallGame/Movements.xml.
        /// </summary>
        public static string configPath { get { return s_configPath; } }


        // Random Number Generator
        protected System.Random m_random = new System.Random();


        // Cat
        protected AICat m_cat = new AICat();
        protected MovementInfo m_movementInfo;


        // Unity Variables
        public Transform BallTransform { get; set; }


        // Gestures
        protected GestureSystem m_gestureSystem = new GestureSystem();
        protected GestureSet m_gestureSet = new GestureSet();


        // Camera
        protected float m_cameraFOV = 35f;
        protected float m_cameraAspectRatio = 1.6f;


        // Audio
        private AudioSource m_audioSource;


        // Constructor
        public BaseBallGame(AudioSource _audioSource)
        {
            Trajectory.SetDefaultGravity(981f);
            BallTransform = null;
            m_audioSource = _audioSource;
        }


        internal bool Busy()
        {
            return m_cat.Busy();
        }


        // Update
        public virtual void Update()
        {
        }


        /// <summary>
        /// Gives the table to the cat before setting the start index, because SetMoveInfo resets
        /// the cat's indices to zero.
        /// </summary>
        public void SetupGame(Vector3 _cameraPos, Vector3 _hexagonCentre, uint _startPos)
        {
            m_movementInfo = MovementInfo.Create(_cameraPos, _hexagonCentre);
            m_gestureSystem.GestureSet = m_gestureSet;
            m_cat.SetMoveInfo(m_movementInfo);
            m_cat.SetStartPos(_startPos);
        }

        public Vector3 GetCurCatPos()
        {
            return m_cat.GetCurCatPos();
        }

        public uint GetCurCatIdx()
        {
            return m_cat.GetCurCatPosIdx();
        }

        public Vector3? GetForcedCatPos()
        {
            return m_cat.GetForcedCatPos();
        }

        /// <summary>
        /// Uses the table's ready animations as the cat's idles, then snaps the cat to its stored
        /// position.
        /// </summary>
        public void SetupCatAnims(AnimationQueue _animationPlayer)
        {
            m_cat.SetAnimationPlayer(_animationPlayer, m_movementInfo.GetReadyAnims());
            m_cat.ForcePosition(GetCurCatPos());
        }


        public void PostAnimAdvance()
        {
            m_cat.PostAnimUpdate();
        }


        public void SetFOV(float _cameraFOV, float _aspectRatio)
        {
            m_cameraFOV = _cameraFOV;
            m_cameraAspectRatio = _aspectRatio;
        }


        // Pitch conversion
        public static float XNAToUnityPitch(float _xnaPitch)
        {
            // A positive XNA pitch is added to 1 and a negative one is halved first: 0.5 gives
            // 1.5, 1 gives 2, -0.5 gives 0.75, and -1 gives 0.5.
            float unityPitch = (_xnaPitch >= 0) ? (1f + _xnaPitch) : (1f - (-_xnaPitch) / 2f);
            return unityPitch;
        }


        public void PlayOneShot(AudioClip _clip)
        {
            // Fixed volume of 0.5; the pitch stays whatever the source last had.
            AudioSourceWrapper.PlayOneShot(m_audioSource, _clip, 0.5f);
        }


        public void PlayOneShot(AudioClip _clip, float _volume, float _pitch)
        {
            AudioSourceWrapper.PlayOneShot(m_audioSource, _clip, _volume);
            // The converted pitch remains on the shared source, so later one-shots inherit it.
            m_audioSource.pitch = XNAToUnityPitch(_pitch);
        }
    }
}
