/*
 * Runs a tricks challenge. It builds a shuffled list of trick groups from the setup and tracks
 * which trick the player must perform next. It checks played tricks, loops and bad gestures
 * against that trick, and drives the score, timer, countdown audio and an ITricksGUI. Begin must
 * run first, because it creates the GUI that Restart, GenerateSequence and the Score setter all
 * report to. The host then calls Advance each frame until it returns false, and forwards input
 * through OnTrickPlayed, OnTrickLooped, OnBadGesture and OnReadyForInput. A wrong trick sends the
 * player back to the first trick of the current group, and a finished group pays its points and
 * extra time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCodeShared;
using UnityEngine;

public class TricksChallenge
{
    protected readonly TricksChallengeSetup m_setup;
    /// <summary>
    /// Flattened sequence stored in pairs. Each even slot holds a TrickSequenceStartElement when
    /// the next trick begins a group, or null otherwise, and each odd slot holds a trick. For
    /// example, groups of 2 and 1 tricks give [start, A1, null, A2, start, B1].
    /// </summary>
    private List<TrickSequenceElement> m_trickList;
    /// <summary>
    /// Even index of the start element of the group being played. Restart sets it to 0, and the
    /// CurrentTrickIndex setter moves it on whenever the index lands just after a start element.
    /// </summary>
    private int m_currentSequenceStartIdx = -1;
    private int m_currentTrickIndex_Backing;

    /// <summary>
    /// Seconds left in the current stall: the countdown, the completion pause or the out-of-time
    /// pause. While it is positive, input is ignored and Advance does not run the trick timer.
    /// </summary>
    protected float m_delayTime = -1.0f;
    protected bool m_timed;
    protected float m_timeLeft;
    /// <summary>
    /// Fractional spare-time bonus accumulated so far; only its whole-number growth is added to
    /// Score.
    /// </summary>
    protected float m_totalBonusScore;
    /// <summary>
    /// Loops of the current trick counted by OnTrickLooped; reset whenever CurrentTrickIndex is
    /// assigned.
    /// </summary>
    protected int m_loopCount;
    protected List<TricksGrabbable> m_currentGrabbables = new List<TricksGrabbable>();
    protected bool c_debugShowFailureReason;
    /// <summary>
    /// Seconds until the tutorial failure text is cleared; a negative value means no clear is
    /// pending.
    /// </summary>
    protected float m_failureReasonCountdown = -1.0f;
    /// <summary>
    /// Set after a correct or incorrect trick so that the next Advance refreshes the failure text
    /// once.
    /// </summary>
    protected bool m_updateFailureReason;

    protected ITricksGUI m_gui;

    /// <summary>
    /// True when the trick index has moved but the GUI has not yet been told through
    /// OnReadyForTrick.
    /// </summary>
    private bool m_trickChanged = true;
    /// <summary>
    /// Pause after a wrong gesture before OnReadyForInput may refresh the GUI. It starts negative
    /// so the first refresh is not blocked.
    /// </summary>
    private float m_delayAfterIncorrect = -1.0f;
    /// <summary>
    /// Set by OnReadyForInput once no current trick remains. It blocks further input and lets
    /// Advance return false.
    /// </summary>
    private bool m_finished = false;

    // Audio
    private AudioClip m_sound_Countdown;
    private AudioClip m_sound_Correct;
    private AudioClip m_sound_Incorrect;
    private AudioClip m_sound_ScoreForTime;
    private AudioClip m_sound_GrabTime;
    private AudioClip m_sound_GrabCoins;
    private AudioClip m_sound_Finished;
    private AudioClip m_sound_Failed;
    private AudioClip m_sound_TimeLow;
    private AudioClip m_sound_ResultsSuccess;
    private AudioClip m_sound_ResultsFailed;
    private AudioSource m_audioSource;
    /// <summary>
    /// Last pause state seen by Advance, and whether Advance itself paused the audio source, so a
    /// resume only undoes its own pause.
    /// </summary>
    private bool m_gamePaused = false;
    private bool m_audioPaused = false; 

    // Constants
    protected const float c_initialDelayTime = 3.0f;
    protected const float c_completedDelayTime = 5.0f;
    protected const float c_failedDelayTime = 4.0f;
    /// <summary>
    /// Spare seconds converted to points per real second during the end-of-challenge drain.
    /// </summary>
    protected const float c_bonusScoreRate = 4.0f;
    protected const float c_failureReasonCountdownMax = 2.5f;
    private const float c_delayAfterIncorrectMax = 0.5f;


    public TricksChallenge(TricksChallengeSetup _setup)
    {
        m_setup = _setup;

        // All challenge sounds play through the main camera's audio source, so Camera.main must
        // exist when the challenge is constructed.
        m_audioSource = UnityEngine.Camera.main.audio;
    }

    /// <summary>
    /// Flags describing why a gesture failed. OnTrickPlayed ORs WrongGesture into it and only a
    /// correct trick resets it to None, so flags pile up across failed attempts.
    /// </summary>
    public Trick.TrickFailureReason FailureReason { get; set; }

    int m_score_Backing = 0;

    public int Score
    {
        get
        {
            return m_score_Backing;
        }

        // Every score change is pushed to the GUI, so m_gui must be set before Score is assigned.
        protected set
        {
            m_score_Backing = value;
            m_gui.UpdateScore(value);
        }
    }

    /// <summary>
    /// Returns null for any index outside the list. Callers treat a null odd slot as the end of the
    /// sequence and a null even slot as a trick that continues the same group.
    /// </summary>
    public TrickSequenceElement GetTrick(int _index)
    {
        if (_index < m_trickList.Count && _index >= 0)
        {
            return m_trickList[_index];
        }
        return null;
    }

    public TrickSequenceElement GetCurrentTrick()
    {
        return GetTrick(CurrentTrickIndex);
    }

    public int CurrentTrickIndex
    {
        get
        {
            return m_currentTrickIndex_Backing;
        }

        // Rounds down to an even number, then adds one: 4 becomes 5, 3 stays 3, and 0 or -1 become
        // 1, since integer division truncates toward zero. Any assignment, even of the current
        // value, also flags the GUI for a refresh and resets the loop count.
        private set
        {
            // Force the index onto a trick slot (odd index)
            m_currentTrickIndex_Backing = 2*(value/2) + 1;

            // If the correct backing trick is there, also set the subsequence start index 
            if (GetTrick(CurrentTrickIndex - 1) != null)
            {
                m_currentSequenceStartIdx = CurrentTrickIndex - 1;
            }

            m_trickChanged = true;
            m_loopCount = 0;
        }
    }

    /// <summary>
    /// Reshuffles the groups, hides and drops any grabbables still shown, returns to the first
    /// trick at index 1 and refills the timer. In timed mode the 3-second stall makes Advance show
    /// the countdown before the timer starts; untimed challenges start at once.
    /// </summary>
    protected void Restart()
    {
        // Reset all state
        GenerateSequence();
        m_currentSequenceStartIdx = 0;
        foreach (TricksGrabbable grabbable in m_currentGrabbables)
        {
            grabbable.Hide();
        }
        m_currentGrabbables.Clear();
        CurrentTrickIndex = 1;
        m_finished = false;
        m_timeLeft = m_setup.m_timeLimit;
        m_gui.OnTimeChanged(m_timeLeft);
        Score = 0;
        m_totalBonusScore = 0.0f;

        // Stall (for the Countdown timer)
        if (m_timed)
        {
            m_delayTime = c_initialDelayTime;
        }
    }

    /// <summary>
    /// Moves back to the first trick of the current group, in the slot just after its start
    /// element.
    /// </summary>
    protected void RevertToSubsequenceStart()
    {
        CurrentTrickIndex = m_currentSequenceStartIdx + 1;
    }

    /// <summary>
    /// Called on a correct trick or after enough loops. If the GUI has not yet been told about the
    /// current trick, it is told first, so the correct notification applies to what the player saw.
    /// The start index is saved before moving two slots on. The setter changes
    /// m_currentSequenceStartIdx only when the new trick begins a group, so a change means a group
    /// was just finished.
    /// </summary>
    protected void AdvanceToNextTrick()
    {
        m_updateFailureReason = true;
        if (m_trickChanged)
        {
            m_gui.OnReadyForTrick(GetTrick);
            m_trickChanged = false;
        }

        int startIdx = m_currentSequenceStartIdx;

        CurrentTrickIndex += 2;
        m_gui.OnTrickCorrect(CurrentTrickIndex);
        TrickSequenceElement nextTrick = GetCurrentTrick();

        // Past the last trick the lookup returns null, which triggers the completion text, the
        // 5-second stall and the success sound.
        if (nextTrick == null)
        {
            // We're done
            m_gui.UpdateStatusText(FrontEnd.GUI.Local("GUI_Challenge_Complete"));
            m_delayTime = c_completedDelayTime;
            Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_Finished, 0.5f);
        }

        // The null check is needed for the last group. For example, with 6 slots the index goes
        // from 5 to 7 and slot 6 is out of range, so the start index never changes and only this
        // clause pays out the final group.
        if (startIdx != m_currentSequenceStartIdx ||
            nextTrick == null)
        {
            // Just finished a sequence
            TrickSequenceStartElement trickStart = GetTrick(startIdx) as TrickSequenceStartElement;
            // The start element carries its group's index in m_trickRequirements, which gives that
            // group's points and extra time.
            TrickSequence trickInfo = m_setup.m_trickRequirements[trickStart.m_index];

            Score += trickInfo.Points;
            m_timeLeft += trickInfo.ExtraTime;
        }

        // Spawns the grabbable described by the new trick, if any, and routes its bonus to
        // ReceiveGrabbableBonus. It stays in m_currentGrabbables until its own Advance reports it
        // is done.
        if (nextTrick != null)
        {
            TricksGrabbable grabbable = TricksGrabbable.Create(nextTrick.GetGrabbableData());
            if(grabbable != null)
            {
                grabbable.BonusDelegate = ReceiveGrabbableBonus;
                m_currentGrabbables.Add(grabbable);
                grabbable.Show();
            }
        }

        Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_Correct, 0.5f);
    }


    /// <summary>
    /// Draws a seed from a new System.Random and builds the sequence from it.
    /// </summary>
    protected void GenerateSequence()
    {
        // Generate a random number to seed the serries
        System.Random rng = new System.Random();
        GenerateSequence((uint)rng.Next());
    }

    /// <summary>
    /// Rebuilds the list in place. Groups are visited in the order ConvertSequenceIndex gives for
    /// this seed. Each trick is preceded by a start element (for a group's first trick) or by a
    /// null, which keeps tricks on odd slots. The GUI is then handed the lookup, so m_gui must
    /// already exist.
    /// </summary>
    protected void GenerateSequence(uint _randomSeed)
    {
        if (m_trickList == null)
        {
            m_trickList = new List<TrickSequenceElement>(32);
        }
        else
        {
            m_trickList.Clear();
        }

        for (int groupIdx = 0; groupIdx < m_setup.m_trickRequirements.Count; ++groupIdx)
        {
            // Maps the running group position to the group actually used, based on the seed.
            int actualIdx = m_setup.ConvertSequenceIndex(groupIdx, _randomSeed);
            int numInGroup = m_setup.m_trickRequirements[actualIdx].Count;
            for (int trickIdx = 0; trickIdx < numInGroup; ++trickIdx)
            {
                // Subsequence start
                if (trickIdx == 0)
                {
                    m_trickList.Add(new TrickSequenceStartElement(actualIdx));
                }
                else
                {
                    m_trickList.Add(null);
                }

                m_trickList.Add(m_setup.m_trickRequirements[actualIdx][trickIdx]);
            }
        }

        m_gui.OnSequenceChanged(GetTrick);
    }

    /// <summary>
    /// A time limit of 0.01 seconds or less makes the challenge untimed. The GUI is created and
    /// initialised before Restart, which reports the sequence, time and score to it.
    /// </summary>
    public void Begin()
    {
        m_timed = m_setup.m_timeLimit > 0.01f;

        // Setup Audio
        m_gui = new TricksChallengeGUI();
        m_sound_Countdown = AudioLibrary.GetClip("GUI_3_2_1_GO");
        m_sound_Correct = AudioLibrary.GetClip("GUI_yellow");
        m_sound_Incorrect = AudioLibrary.GetClip("GUI_red");
        m_sound_ScoreForTime = AudioLibrary.GetClip("GUI_counter_loop");
        m_sound_GrabTime = AudioLibrary.GetClip("GUI_bubble");
        m_sound_GrabCoins = AudioLibrary.GetClip("GUI_bubble");
        m_sound_Finished = AudioLibrary.GetClip("GUI_challenge_success");
        m_sound_Failed = AudioLibrary.GetClip("GUI_times_up");
        m_sound_TimeLow = AudioLibrary.GetClip("GUI_countdown");
        m_sound_ResultsSuccess = AudioLibrary.GetClip("GUI_challenge_success");
        m_sound_ResultsFailed = AudioLibrary.GetClip("GUI_challenge_fail");

        m_gui.Init(m_timed, m_setup.UseTutorialGUI, c_debugShowFailureReason);

        Restart();
    }

    public void End()
    {
        // The success threshold is the bronze requirement when a bronze reward exists, otherwise
        // the gold one; it only chooses which results sound plays.
        uint scoreNeeded = (m_setup.BronzeReward != null) ?
            m_setup.BronzeReward.PointsNeeded : 
            m_setup.GoldReward.PointsNeeded;

        Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, Score >= scoreNeeded ? m_sound_ResultsSuccess : m_sound_ResultsFailed, 0.5f);

        FrontEnd.GUI.ShowChallengeResult(m_setup.m_id, (uint)Score);
    }

    /// <summary>
    /// Per-frame update that returns false when the challenge should close; a _time near zero
    /// counts as a paused game. The order matters. Audio, failure text and grabbables update even
    /// while stalled, and untimed challenges stop there. Timed ones then handle the post-sequence
    /// bonus drain, then the stall, and finally the trick timer.
    /// </summary>
    public bool Advance(float _time)
    {
        m_gui.Advance();

        // Finished untimed challenges stop at once; finished timed ones keep running until the
        // bonus drain has emptied the timer.
        if (m_finished && (m_timeLeft <= 0.0f || !m_timed))
            {
            return false;
        }

        if(m_audioSource != null)
        {
            // Only a change of pause state acts. Audio is paused only if something is playing, and
            // resumed only if this code paused it.
            bool isPaused = (_time < 0.00001f);
            if(m_gamePaused != isPaused)
            {
                if(isPaused && m_audioSource.isPlaying)
                {
                    // Pause it
                    Utils.AudioSourceWrapper.Pause(m_audioSource);
                    m_audioPaused = true;
                }
                else if(!isPaused && m_audioPaused)
                {
                    Utils.AudioSourceWrapper.Resume(m_audioSource);
                    m_audioPaused = false;
                }
            }
            m_gamePaused = isPaused;
        }


        // Advance Failure Rationalization Countdown
        if (m_failureReasonCountdown >= 0.0f)
        {
            m_failureReasonCountdown -= _time;
            if (m_failureReasonCountdown < 0.0f)
            {
                m_gui.UpdateFailureReason(null);
            }
        }

        // Update the Failure reason
        UpdateFailureReason();

        // Advance Grabbables
        if (m_currentGrabbables.Count > 0)
        {
            // Removals are gathered first because removing from the list inside its own foreach
            // would throw.
            List<TricksGrabbable> grabsToRemove = null;
            foreach (TricksGrabbable grabbable in m_currentGrabbables)
            {
                if (!grabbable.Advance(_time))
                {
                    if (grabsToRemove == null)
                    {
                        grabsToRemove = new List<TricksGrabbable>();
                    }
                    grabsToRemove.Add(grabbable);
                }
            }

            if (grabsToRemove != null)
            {
                foreach (TricksGrabbable grab in grabsToRemove)
                {
                    m_currentGrabbables.Remove(grab);
                }
            }
        }

        // Advance "Incorrect" delay
        if (m_delayAfterIncorrect > 0.0f)
        {
            m_delayAfterIncorrect -= _time;
        }

        // Miscellaneous updates
        if (!m_timed)
        {
            return true;
        }
        else 
        {
            // No current trick means the sequence is complete. The completion stall is waited out,
            // then spare time drains into points each frame.
            TrickSequenceElement currentTrick = GetCurrentTrick();
            if (currentTrick == null)
            {
                if (m_delayTime > 0.0f)
                {                       
                    m_delayTime -= _time;
                }
                else
                {
                    // Show time left and score bonus for time
                    m_gui.UpdateStatusText(null);
                    AdvanceScoreBonus(_time);
                }
                return true;
            }
        }

        // Wait for initial countdown
        if (m_delayTime > 0.0f)
        {
            // If out of time, wait specified time here before exiting
            if (m_timeLeft <= 0.0f)
            {
                // After running out of time, the failure stall counts down here and Advance
                // returns false once it passes zero.
                m_delayTime -= _time;
                if (m_delayTime < 0.0f)
                {
                    return false;
                }
            }
            else
            {
                // Whole seconds before this frame. When subtracting _time drops the delay below
                // that number, a boundary was crossed and the number is shown. For example, 3.0
                // gives 3, and 2.984 < 3 shows "3". At 2.984 the number is 2 and 2.968 is not
                // below it, so nothing changes until the delay falls under 2.
                int countdownNumber = (int)m_delayTime; 
                m_delayTime -= _time;
                if (m_delayTime < 0.0f)
                {                    
                    m_gui.UpdateStatusText(null);
                }
                else if (countdownNumber > m_delayTime)
                {
                    m_gui.UpdateStatusText((float)countdownNumber + "");

                    // The countdown clip starts only if nothing is playing, so it is not restarted
                    // at every number.
                    if(!m_audioSource.isPlaying)
                    {
                        m_audioSource.loop = false;
                        m_audioSource.clip = m_sound_Countdown;
                        m_audioSource.volume = 0.5f;
                        Utils.AudioSourceWrapper.Play(m_audioSource);
                    }
                }
            }
            return true;
        }

        // Advance timer
        float oldTimeLeft = m_timeLeft;
        m_timeLeft -= _time;
        // Running out clamps the timer to zero and starts the 4-second failure stall; the next
        // frames take the stall branch above and end the challenge.
        if (m_timeLeft < 0.0f)
        {
            m_timeLeft = 0.0f;
            m_delayTime = c_failedDelayTime;
            m_gui.UpdateStatusText(FrontEnd.GUI.Local("GUI_Out_Of_Time"));

            Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_Failed, 0.5f);
        }
        else
        {
            // Ticks once for each whole second crossed within the last 5.5 seconds. For example,
            // going from 5.01 to 4.99 gives 5 > 4, so it ticks at 5, 4, 3, 2 and 1.
            if (oldTimeLeft < 5.5f && (int)oldTimeLeft > (int)m_timeLeft)
            {
                Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_TimeLow, 0.5f);
            }
        }
        m_gui.OnTimeChanged(m_timeLeft);

        return true;
    }

    /// <summary>
    /// Drains spare time at four times real time, never more than remains, and converts it at
    /// m_pointsPerSpareSecond. Fractions build up in m_totalBonusScore and only new whole points
    /// reach Score. With 10 points per second and 0.02 s frames, each frame drains 0.08 s for 0.8
    /// points, so Score gains 0, then 1 as the total passes 1.6. The counter sound loops while time
    /// remains and stops at zero.
    /// </summary>
    private void AdvanceScoreBonus(float _time)
    {
        if (m_timeLeft > 0.0f)
        {
            float bonusTime = System.Math.Min(m_timeLeft, _time * c_bonusScoreRate);
            float newPoints = (float)m_setup.m_pointsPerSpareSecond * bonusTime;

            int oldPointsInt = (int)m_totalBonusScore;
            int newPointsInt = (int)(m_totalBonusScore + newPoints);
            int diff = newPointsInt - oldPointsInt;

            if (diff > 0)
            {
                Score += diff;
            }

            m_totalBonusScore += newPoints;
            m_timeLeft -= bonusTime;
            m_gui.OnTimeChanged(m_timeLeft);

            if (m_timeLeft > 0.0f)
            {
                if(!m_audioSource.isPlaying)
                {
                    m_audioSource.loop = true;
                    m_audioSource.clip = m_sound_ScoreForTime;
                    m_audioSource.volume = 0.5f;
                    Utils.AudioSourceWrapper.Play(m_audioSource);
                }                
            }
            else
            {
                Utils.AudioSourceWrapper.Stop(m_audioSource);
            }
        }
    }

    /// <summary>
    /// Skips the drain by paying all remaining spare time at once, truncated to whole points, and
    /// emptying the timer. It only acts after the last trick in a timed challenge.
    /// </summary>
    private void QuickScoreBonus()
    {
        if (GetCurrentTrick() == null && m_timed && m_timeLeft > 0.0f)
        {
            float newPoints = (float)m_setup.m_pointsPerSpareSecond * m_timeLeft;
            Score += (int)newPoints;
            m_totalBonusScore += newPoints;
            m_timeLeft = 0.0f;
            m_gui.OnTimeChanged(m_timeLeft);
            Utils.AudioSourceWrapper.Stop(m_audioSource);
        }
    }

    /// <summary>
    /// Set-up moves for the needed trick, which OnTrickPlayed ignores instead of counting as wrong.
    /// For example, Sit may precede SittingJump, SpinOnBum or HighJump.
    /// </summary>
    private static bool IsCorrectPreTrick(TrickID _trickPlayed, TrickID _trickNeeded)
    {
        switch (_trickPlayed)
        {
            case TrickID.BallerinaDummy:
                return _trickNeeded == TrickID.Ballerina;
            case TrickID.Sit:
                return _trickNeeded == TrickID.SittingJump ||
                        _trickNeeded == TrickID.SpinOnBum ||
                        _trickNeeded == TrickID.HighJump;
        }

        return false;
    }

    /// <summary>
    /// Substitutes accepted for the needed trick. This is not symmetric for Jump: SittingJump or
    /// HighJump count as Jump, but Jump counts as neither.
    /// </summary>
    private static bool IsAcceptableAlternative(TrickID _trickPlayed, TrickID _trickNeeded)
    {
        switch (_trickNeeded)
        {
            case TrickID.SpinJumpLeft:
                return _trickPlayed == TrickID.SpinJumpRight;
            case TrickID.SpinJumpRight:
                return _trickPlayed == TrickID.SpinJumpLeft;
            case TrickID.Jump:
                return _trickPlayed == TrickID.SittingJump ||
                       _trickPlayed == TrickID.HighJump;
            case TrickID.HighJump:
                return _trickPlayed == TrickID.SittingJump;
            case TrickID.SittingJump:
                return _trickPlayed == TrickID.HighJump;
        }

        return false;
    }

    /// <summary>
    /// Ignored when finished, during a stall or with no current trick. A set-up move returns before
    /// any grabbable is primed, while any other trick, right or wrong, may prime grabbables it can
    /// collect. The trick or an accepted substitute then advances. Anything else adds WrongGesture
    /// and goes through OnBadGesture with null, which skips that method's touch and
    /// already-advanced checks.
    /// </summary>
    public void OnTrickPlayed(GameCodeShared.TrickID _trick)
    {
        if (m_finished)
        {
            return;
        }

        if (m_delayTime > 0.0f)
        {
            return;
        }

        var trick = GetCurrentTrick();
        if (trick == null)
        {
            // Something wrong somewhere
            return;
        }

        if (IsCorrectPreTrick(_trick, trick.m_id))
        {
            return;
        }

        // Just played a trick that can grab one of the rings
        foreach (TricksGrabbable grabbable in m_currentGrabbables)
        {
            if (grabbable.TrickWillGrab(_trick))
            {
                grabbable.PrepareToCollect(0.5f);
            }
        } 

        if (_trick == trick.m_id || IsAcceptableAlternative(_trick, trick.m_id))
        {
            FailureReason = Trick.TrickFailureReason.None;
            AdvanceToNextTrick();            
        }
        else
        {
            FailureReason |= Trick.TrickFailureReason.WrongGesture;
            OnBadGesture(null);
        }
    }

    /// <summary>
    /// Counts loops only of the current trick. The trick advances once the count reaches
    /// m_loopsForRepeat: a value of 3 advances on the third loop, and 0 or 1 on the first. The
    /// count resets when the index changes.
    /// </summary>
    public void OnTrickLooped(GameCodeShared.TrickID _trick)
    {
        if (m_finished)
        {
            return;
        }

        if (m_delayTime > 0.0f)
        {
            return;
        }

        var trick = GetCurrentTrick();
        if (trick != null && trick.m_id == _trick)
        {
            if (trick.m_loopsForRepeat <= ++m_loopCount)
            {
                AdvanceToNextTrick();
            }
        }
    }

    /// <summary>
    /// A single touch never counts as wrong. It only calls QuickScoreBonus, which does something
    /// only after the last trick of a timed challenge.
    /// </summary>
    public void OnBadGesture(GestureLib.GestureState _gestureState)
    {
        // This is a short-circuit for a single touch - bit nasty but it works for now
        if (_gestureState != null && _gestureState.Type == GestureLib.GestureState.Types.Touch)
        {
            QuickScoreBonus();
            return;
        }

        if (m_finished)
        {
            return;
        }

        if (m_delayTime > 0.0f)
        {
            return;
        }

        if (_gestureState != null && m_trickChanged)
        {
            // Gesture invalidated but we've already correctly invalidated something and advanced
            // so don't do anything here
            return;
        }

        // Keeps any more specific reason already set; otherwise it records that the gesture was
        // not recognised.
        if (FailureReason == Trick.TrickFailureReason.None)
        {
            FailureReason = Trick.TrickFailureReason.UnrecognisedGesture;
        }

        m_updateFailureReason = true;
        // Sends the player back to the group's first trick. The setter flags the GUI, but
        // OnReadyForInput waits until the 0.5-second delay below has run out before refreshing it.
        RevertToSubsequenceStart();
        m_gui.OnTrickIncorrect(CurrentTrickIndex);

        m_delayAfterIncorrect = c_delayAfterIncorrectMax;
        Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_Incorrect, 0.5f);
    }

    /// <summary>
    /// Refreshes the GUI for a changed trick once any wrong-gesture delay is over. Finding no
    /// current trick here is what sets m_finished.
    /// </summary>
    public void OnReadyForInput()
    {
        if (m_trickChanged && m_delayAfterIncorrect < 0.0f)
        {
            m_gui.OnReadyForTrick(GetTrick);

            if (GetCurrentTrick() == null)
            {
                m_finished = true;
            }

            m_trickChanged = false;
        }
    }

    /// <summary>
    /// Callback set on each grabbable. It awards gold through MoneyManager and adds bonus seconds
    /// to the timer, each with its own sound.
    /// </summary>
    internal void ReceiveGrabbableBonus(uint _gold, float _time)
    {
        if (_gold > 0)
        {
            GameCodeShared.MoneyManager.Award(_gold);
            Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_GrabCoins, 0.5f);
        }

        if (_time > 0.0f)
        {
            m_timeLeft += _time;
            Utils.AudioSourceWrapper.PlayOneShot(m_audioSource, m_sound_GrabTime, 0.5f);
        }
    }

    /// <summary>
    /// Runs from Advance every frame but only acts after m_updateFailureReason was set. In tutorial
    /// mode the first matching branch wins, so WrongGesture together with TooShort shows the
    /// wrong-gesture help. None shows the confirmation, and unmatched flags show a single space.
    /// Advance clears the text after 2.5 seconds. The flag is cleared in every case, so the text is
    /// built once per event.
    /// </summary>
    protected void UpdateFailureReason()
    {
        if (m_setup.UseTutorialGUI && m_updateFailureReason)
        {
            string failureReason;

            if ((FailureReason & (Trick.TrickFailureReason.WrongGesture | Trick.TrickFailureReason.UnrecognisedGesture | Trick.TrickFailureReason.BadDirection | Trick.TrickFailureReason.PreviousMovementDisallowed | Trick.TrickFailureReason.NotRepeating)) != 0)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_WRONG_GESTURE");
            }
            else if ((FailureReason & Trick.TrickFailureReason.HoldAtEndTooLong) != 0)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_LET_GO_QUICKER");
            }
            else if ((FailureReason & (Trick.TrickFailureReason.HoldAtInflectionTooLong | Trick.TrickFailureReason.HoldMidLineTooLong)) != 0)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_GESTURE_SHOULD_BE_SMOOTHER");
            }
            else if ((FailureReason & Trick.TrickFailureReason.TooShort) != 0)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_LINE_TOO_SHORT");
            }
            else if ((FailureReason & Trick.TrickFailureReason.RepeatCountTooLow) != 0)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_SCRUB_MORE");
            }
            else if ((FailureReason & Trick.TrickFailureReason.HoldAtEndTooShort) != 0)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_HOLD_LONGER");
            }
            else if (FailureReason == Trick.TrickFailureReason.None)
            {
                failureReason = FrontEnd.GUI.Local("GUI_TUTORIAL_HELP_THATS_RIGHT");
            }
            else
            {
                failureReason = " ";
            }

            m_failureReasonCountdown = c_failureReasonCountdownMax;
            m_gui.UpdateFailureReason(failureReason);
        }
        else if (c_debugShowFailureReason && FailureReason != Trick.TrickFailureReason.None)
        {
            m_gui.UpdateFailureReason(FailureReason.ToString());
        }

        m_updateFailureReason = false;
    }
}
