/*
 * Runs a timed catch challenge as a state machine that Update drives once per frame. It waits for
 * the cat, then runs a three-second countdown with its sound, then a running phase that counts
 * catches and misses. Running ends when the time limit runs out or when misses exceed the
 * allowance. CatchAttempt feeds results in but counts them only while running, and success is
 * judged against the bronze points threshold. Frames with zero delta time pause any playing audio
 * and freeze all timers until time moves again.
 */
using UnityEngine;
using Utils;

namespace BallGame
{
    public class BallGameChallenge
    {
        public BallGameChallenge(GameCodeShared.ChallengeSetupBallGame _params, AudioSource _audio)
        {
            m_audio = _audio;
            m_params = _params;
        }


        /// <summary>
        /// Counters and timers are writable only inside this class; Reset and the start of the
        /// countdown both clear the counters.
        /// </summary>
        internal uint Catches { get; private set; }
        internal uint Misses { get; private set; }
        internal float StateTimer { get; private set; }
        internal float ChallengeTimer { get; private set; }
        private BallGameChallengeState m_state;
        /// <summary>
        /// Changing state zeroes StateTimer, and entering Running also zeroes ChallengeTimer;
        /// assigning the current state again changes nothing.
        /// </summary>
        internal BallGameChallengeState State
        {
            get
            {
                return m_state;
            }
            private set
            {
                if (value != m_state)
                {
                    m_state = value;
                    StateTimer = 0f;

                    if (m_state == BallGameChallengeState.Running)
                    {
                        ChallengeTimer = 0f;
                    }
                }
            }
        }
        
		/// <summary>
		/// The same bronze threshold decides success when the challenge ends.
		/// </summary>
		public uint RequiredCatches { get { return m_params.m_bronze.PointsNeeded; } }
		
        private AudioClip m_audioClip_3_2_1_go = AudioLibrary.GetClip("GUI_3_2_1_GO");
        private AudioClip m_audioClip_countDown = AudioLibrary.GetClip("GUI_countdown");
        private AudioClip m_audioClip_success = AudioLibrary.GetClip("GUI_challenge_success");
        private AudioClip m_audioClip_fail = AudioLibrary.GetClip("GUI_challenge_fail");
        private AudioSource m_audio;
        private bool m_audioPaused;
        internal GameCodeShared.ChallengeSetupBallGame m_params;
        internal BallGameChallengeState m_bannerState;

        /// <summary>
        /// Returns true once the state is Finished, including on every later call.
        /// </summary>
        public bool Update(bool _catReady)
        {
            // A zero delta marks a paused frame: playing audio is paused once, the flag prevents
            // repeat pauses, and nothing advances.
            if (Time.deltaTime == 0f)
            {
                if (!m_audioPaused)
                {
                    if (m_audio.clip != null && m_audio.isPlaying)
                    {
                        AudioSourceWrapper.Pause(m_audio);
                        m_audioPaused = true;
                    }
                }
                return false;
            }

            // The first frame with time moving again resumes what was paused.
            if (m_audioPaused)
            {
                AudioSourceWrapper.Resume(m_audio);
                m_audioPaused = false;
            }

            StateTimer += Time.deltaTime;

            switch (State)
            {
                case BallGameChallengeState.WaitingForCat:
                    // Counters are cleared here too, so a new attempt starts from zero even
                    // without Reset.
                    if (_catReady)
                    {
                        State = BallGameChallengeState.WaitingForCountDown;
                        Misses = 0;
                        Catches = 0;
                        m_audio.clip = m_audioClip_3_2_1_go;
                        m_audio.volume = 1f;
                        AudioSourceWrapper.Play(m_audio);
                    }
                    break;

                case BallGameChallengeState.WaitingForCountDown:
					// The countdown lasts three seconds of StateTimer regardless of how long the
					// clip is.
					if (StateTimer >= 3f)
					{
						State = BallGameChallengeState.Running;
						m_audio.clip = null;
					}
                    else
                    {
                        if (!m_audio.isPlaying)
                        {
                            // Make sure we can play the tick down when we need to
                            m_audio.clip = null;
                        }
                    }
                    break;

                case BallGameChallengeState.Running:
                    // Misses must exceed m_allowedMisses, so with 2 allowed, the third miss ends
                    // the challenge on the next frame.
                    if (Misses > m_params.m_allowedMisses)
                    {
                        State = BallGameChallengeState.Finished;
                    }
                    else
                    {
                        float previousTimer = ChallengeTimer;
                        ChallengeTimer += Time.deltaTime;

                        float timeLeft = m_params.m_timeLimit - ChallengeTimer;

                        if (timeLeft <= 5f)
                        {
                            if (timeLeft > 0f)
                            {
                                // Ticks each time the elapsed time crosses a whole second within
                                // the last five seconds. For example, with a 30 s limit,
                                // ChallengeTimer going from 25.98 to 26.01 floors to 25 and 26, so
                                // a tick plays.
                                if (Mathf.Floor(previousTimer) != Mathf.Floor(ChallengeTimer))
                                {
                                    AudioSourceWrapper.PlayOneShot(m_audio, m_audioClip_countDown, 1f);
                                }
                            }
                            else
                            {
                                // Clamps the timer so it never reports more than m_timeLimit.
                                ChallengeTimer = m_params.m_timeLimit;
                                State = BallGameChallengeState.Finished;
                            }
                        }
                    }

                    // The result sound plays in the frame the state becomes Finished; later frames
                    // skip the Running case, so it plays once.
                    if (State == BallGameChallengeState.Finished)
                    {
                        bool success = Catches >= m_params.m_bronze.PointsNeeded;
                        AudioSourceWrapper.PlayOneShot(m_audio, success ? m_audioClip_success : m_audioClip_fail, 1f);
                    }

                    break;
            }

            return State == BallGameChallengeState.Finished;
        }


        public bool Waiting()
        {
            return State == BallGameChallengeState.WaitingForCat;
        }


        public bool Finished()
        {
            // Uses >=, so any state ordered after Finished also counts as finished.
            return State >= BallGameChallengeState.Finished;
        }


        /// <summary>
        /// Returns true only when a catch is counted. In NoBounceCatches mode, a catch after any
        /// bounce is neither counted nor a miss. A failure always adds a miss, and with the
        /// IncrementRequiredCount penalty it also removes one catch, never going below zero.
        /// </summary>
        public bool CatchAttempt(bool _succeeded, uint _numBOunces)
        {
            if (State == BallGameChallengeState.Running)
            {
                // Catch
                if (_succeeded)
                {
                    if (_numBOunces == 0 || m_params.m_type != GameCodeShared.BallGameChallengeType.NoBounceCatches)
                    {
                        ++Catches;
                        return true;
                    }
                }
                else
                {
                    if (m_params.m_penalty == GameCodeShared.BallGameFailurePenalty.IncrementRequiredCount && Catches > 0)
                    {
                        --Catches;
                    }
                    ++Misses;
                }
            }

            return false;
        }


        /// <summary>
        /// StateTimer is zeroed explicitly because the State setter skips that when the state is
        /// already WaitingForCat; ChallengeTimer is zeroed later, on entering Running.
        /// </summary>
        public void Reset()
        {
            State = BallGameChallengeState.WaitingForCat;
            Catches = 0;
            Misses = 0;
            StateTimer = 0f;
        }
    }
}
