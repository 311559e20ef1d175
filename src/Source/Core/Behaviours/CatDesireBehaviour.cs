using System;
using System.Collections;
using GameCodeShared;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// A desire is a thing the cat would like to do.  It has an animation sequence attached for when the cat is performing the desire.
/// Fetch style desires only offer actions whose item is unlocked, so the player has to give the cat something to do rather than it being assumed the cat wants to do it whenever it's able.
/// </summary>
[Serializable]
public class CatDesireBehaviour
{
    /// <summary>
    /// if set, the name of idle animations to use.  This causes the behaviour to be a generic 'wander and idle' system.
    /// </summary>
    public string[] idleAnims;

    /// <summary>
    /// From this index onwards the idle anims play fully.  Anims before this index can be interrupted by the player stroking the cat.
    /// </summary>
    public int firstUninteruptableIdle;

    /// <summary>
    /// if set then this is a 'get a toy and play with it' style behaviour
    /// </summary>
    public CatDesireBehaviourFetch[] fetches;

    /// <summary>
    /// array of the resolved animation sequences used for the idle animations
    /// </summary>
    AnimSequence[] m_idleSeqs;

    /// <summary>
    /// array of the time since each one has run
    /// </summary>
    int[] m_idleTimeSinceRun;


    public void ResolveLinks()
    {
        // A null idleAnims gives empty arrays, so DoIdle exits early instead of failing; this must
        // run before DoIdle or DoFetch.
        m_idleSeqs = new AnimSequence[idleAnims == null ? 0 : idleAnims.Length];
        m_idleTimeSinceRun = new int[idleAnims == null ? 0 : idleAnims.Length];
        for (int i = 0; i < m_idleSeqs.Length; ++i)
        {
            m_idleSeqs[i] = AnimSequence.ResolveLink(idleAnims[i]);
            // Starting every timer at the idle count puts each idle above minTimeSinceRun (at most
            // 1), so no idle is skipped as recently run on its first pick.
            m_idleTimeSinceRun[i] = m_idleSeqs.Length; // prevent it being stuck on first idle
        }
        if (fetches != null)
        {
            foreach (CatDesireBehaviourFetch fetch in fetches)
                fetch.ResolveLinks();
        }
    }

    /// <summary>
    /// Only idles below firstUninteruptableIdle can be cut short by a stroke, and only when
    /// _allowStroke is set.
    /// </summary>
    public IEnumerator DoIdle(AnimationQueue _queue, Random _random, MainInteractionScript _mainScript, bool _allowStroke)
    {
        // early out if no idle set
        if (m_idleSeqs == null || m_idleSeqs.Length == 0)
            yield break;

        // try to find an idle animation to run that didn't run recently
        int seqIdx = _random.Next(0, m_idleSeqs.Length);
        int minTimeSinceRun = 0;
        if (m_idleSeqs.Length > 1)
        {
            // Only 0 or 1 comes out of this. For 2 or 3 idles, (int)(0.66) and (int)(0.99) are 0,
            // so any idle may repeat. From 4 idles, (int)(1.32) is 1, so the idle that ran last
            // time is skipped.
            minTimeSinceRun = Mathf.Min(1, (int)(m_idleSeqs.Length * 0.33f));
        }
        // Walks forward at most once through each other idle. If every one ran recently, it keeps
        // the last index it reached.
        int chances = m_idleSeqs.Length - 1;
        while (chances > 0 && m_idleTimeSinceRun[seqIdx] < minTimeSinceRun)
        {
            seqIdx = (seqIdx + 1) % m_idleSeqs.Length;
            --chances;
        }

        // update times since run
        for (int i = 0; i < m_idleSeqs.Length; ++i)
        {
            // Age every idle, then reset the chosen one, so only the chosen idle reads 0 on the
            // next call.
            ++m_idleTimeSinceRun[i];
        }
        m_idleTimeSinceRun[seqIdx] = 0;

        AnimSequence seq = m_idleSeqs[seqIdx];
        // An idle name that did not resolve leaves a null slot. Its timer has already been reset,
        // so it still counts as having run.
        if (seq == null)
        {
            yield break;
        }

        // play the idle sequence
        AnimSequenceInstance running = _queue.sequences.Push(seq);
        while (running != null && running.state != AnimSequenceState.Finished)
        {
            yield return null;

            // interruptable idles let the player stroke the cat at this point
            if (_allowStroke && seqIdx < firstUninteruptableIdle && _mainScript.buttonPressed)
            {
                // Popping the sequence and nulling running ends the loop once stroking finishes,
                // instead of returning to the idle.
                _queue.sequences.Pop(running);
                running = null;
                yield return _mainScript.StartCoroutine(_mainScript.LaunchStroking(UnlockableItemID.Unlockable_None, false));
            }
        }
    }

    public IEnumerator DoFetch(AnimationQueue _queue, Random _random, MainInteractionScript _mainScript)
    {
        // early out if no fetch set
        if (fetches == null || fetches.Length == 0)
            yield break;

        // get a list of the valid fetches which can be used
        int[] validFetches = new int[fetches.Length];
        int validFetchCount = 0;
        for (int fi = 0; fi < fetches.Length; ++fi)
        {
            // Every fetch entry and its actions array must be non-null here.
            for (int ai = 0; ai < fetches[fi].actions.Length; ++ai)
            {
                string actionName = fetches[fi].actions[ai];
                if (actionName != null && actionName != string.Empty)
                {
                    CatDesireAction testAction = DesiresScript.FindAction(actionName);
                    if (testAction != null)
                    {
                        // An action is usable if it needs no unlock or if its item is in the
                        // unlocked set.
                        if (testAction.unlockableItem == UnlockableItemID.Unlockable_None || GameState.UnlockedItems.ContainsKey(testAction.unlockableItem))
                        {
                            validFetches[validFetchCount++] = fi;
                            // One usable action is enough to make the fetch valid. Breaking stops
                            // the fetch being added twice, so validFetchCount never exceeds
                            // fetches.Length.
                            break;
                        }
                    }
                }
            }
        }
        if (validFetchCount == 0)
            yield break;

        // pick a random valid fetch 
        CatDesireBehaviourFetch fetch = fetches[validFetches[_random.Next(0, validFetchCount)]];
        if (fetch == null) // config errors..
            yield break;

        // get an action to perform from the counts - first pass counts valid options, second pass actually assigns one
        CatDesireAction action = null;
        if (fetch.actions != null && fetch.actions.Length > 0)
        {
            int validCount = 0;
            // The first pass counts usable actions and the second picks one of them evenly, with
            // no list allocated.
            for (int pass = 0; pass < 2; ++pass)
            {
                int randChoice = 0;
                if (pass == 1)
                {
                    if (validCount <= 0)
                        break;
                    randChoice = _random.Next(0, validCount);
                }
                for (int i = 0; i < fetch.actions.Length; ++i)
                {
                    string actionName = fetch.actions[i];
                    if (actionName != null && actionName != string.Empty)
                    {
                        CatDesireAction testAction = DesiresScript.FindAction(actionName);
                        if (testAction != null)
                        {
                            if (testAction.unlockableItem == UnlockableItemID.Unlockable_None || GameState.UnlockedItems.ContainsKey(testAction.unlockableItem))
                            {
                                if (pass == 0)
                                {
                                    ++validCount;
                                }
                                else if (pass == 1)
                                {
                                    --validCount;
                                    // Counting down picks the (count - randChoice)th usable
                                    // action. With 3 usable actions, randChoice 0 picks the third,
                                    // 1 the second, and 2 the first.
                                    if (validCount <= randChoice)
                                    {
                                        action = testAction;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        // play the fetch intro
        AnimSequenceInstance waiting = fetch.IntroToWait(_queue);
        // A null intro means this fetch plays nothing.
        if (waiting != null)
        {
            MainInteractionProp attached = null;
            Vector3 attachedPos = Vector3.zero;
            Quaternion attachedRot = Quaternion.identity;
            if (action != null)
            {
                if (action.unlockableItem != UnlockableItemID.Unlockable_None)
                {
                    // The scene object must be named exactly as the enum value. Its pose is saved
                    // so it can be put back after the cat has carried it.
                    GameObject gobj = GameObject.Find(action.unlockableItem.ToString());
                    if (gobj != null)
                    {
                        attached = gobj.GetComponent<MainInteractionProp>();
                        attachedPos = gobj.transform.position;
                        attachedRot = gobj.transform.rotation;
                    }
                }
            }

            while (waiting.state != AnimSequenceState.Looping)
            {
                // If the intro finishes without reaching its loop, the fetch is abandoned. The
                // prop goes back to its saved pose, hidden.
                if (waiting.state == AnimSequenceState.Finished)
                {
                    if (attached != null)
                    {
                        _mainScript.attacher.DetachItem();
                        attached.transform.position = attachedPos;
                        attached.transform.rotation = attachedRot;
                        attached.propVisible = false;
                    }
                    yield break; // scrapped
                }
                if (attached != null)
                {
                    // special attach timings :)
                    if (!attached.propVisible && waiting.signal)
                    {
                        attached.propVisible = true;
                        _mainScript.attacher.AttachItem(attached.gameObject, action.unlockableItem);
                    }
                }
                yield return null;
            }

            // wait for the player to stroke in the main area, or exit the rooms outside area
            float timeout = _mainScript.fetchTimeout;
            // A fetchTimeout of zero or less waits until a button is pressed; otherwise the wait
            // counts down in seconds.
            while (_mainScript.fetchTimeout <= 0 || timeout > 0)
            {
                yield return null;

                if (_mainScript.buttonPressed)
                {
                    // Food and water open the matching inventory and the listed toys launch their
                    // minigame. Any other item just ends the wait.
                    switch (action.unlockableItem)
                    {
                        case UnlockableItemID.Bowl_Food:
                            FrontEnd.GUI.ShowInventory(FrontEnd.Inventory.CategoryName.Food);
                            break;
                        case UnlockableItemID.Bowl_Water:
                            FrontEnd.GUI.ShowInventory(FrontEnd.Inventory.CategoryName.Drink);
                            break;
                        case UnlockableItemID.SmallBall_BaseballRWB:
                        case UnlockableItemID.SmallBall_BaseballWhite:
                        case UnlockableItemID.SmallBall_Bobble:
                        case UnlockableItemID.SmallBall_Coconut:
                        case UnlockableItemID.SmallBall_CricketJade:
                        case UnlockableItemID.SmallBall_CricketRed:
                        case UnlockableItemID.SmallBall_FoamGlitter:
                        case UnlockableItemID.SmallBall_FoamPink:
                        case UnlockableItemID.SmallBall_GlobGreen:
                        case UnlockableItemID.SmallBall_GlobPurple:
                        case UnlockableItemID.SmallBall_Jigsaw:
                        case UnlockableItemID.SmallBall_MarvinBlue:
                        case UnlockableItemID.SmallBall_MarvinCheetah:
                        case UnlockableItemID.SmallBall_MarvinGreen:
                        case UnlockableItemID.SmallBall_MarvinOrange:
                        case UnlockableItemID.SmallBall_MarvinPink:
                        case UnlockableItemID.SmallBall_MarvinRed:
                        case UnlockableItemID.SmallBall_MarvinTiger:
                        case UnlockableItemID.SmallBall_MarvinYellow:
                        case UnlockableItemID.SmallBall_Mudball:
                        case UnlockableItemID.SmallBall_Paper:
                        case UnlockableItemID.SmallBall_Pinecone:
                        case UnlockableItemID.SmallBall_PlasticGold:
                        case UnlockableItemID.SmallBall_PlasticRed:
                        case UnlockableItemID.SmallBall_Rubberbands:
                        case UnlockableItemID.SmallBall_RubberChequered:
                        case UnlockableItemID.SmallBall_RubberSwirl:
                        case UnlockableItemID.SmallBall_Snowball:
                        case UnlockableItemID.SmallBall_String:
                        case UnlockableItemID.SmallBall_TennisGreen:
                        case UnlockableItemID.SmallBall_TennisTriColour:
                        case UnlockableItemID.SmallBall_Wisp:
                        case UnlockableItemID.SmallBall_Wooden:
                        case UnlockableItemID.Skipping_Basic:
                        case UnlockableItemID.Skipping_Fancy:
                        case UnlockableItemID.Skipping_Sport:
                        case UnlockableItemID.Skipping_Tech:
                            FrontEnd.GUI.LaunchMiniGame(action.unlockableItem);
                            break;
                    }
                    yield return null;
                    break;
                }
                else if (_mainScript.outsideButtonPressed)
                {
                    break;
                }
                timeout -= Time.deltaTime;
            }
            // play off
            AnimSequenceInstance outSeq = fetch.RefuseToIdle(_queue, waiting);
            while (outSeq != null && outSeq.state != AnimSequenceState.Finished)
            {
                if (attached != null)
                {
                    // A pending exit sequence has not started yet, so its signal is not used to
                    // hide the prop.
                    if (outSeq.state != AnimSequenceState.Pending)
                    {
                        // hide at special time
                        if (attached.propVisible && !outSeq.signal)
                        {
                            attached.propVisible = false;
                        }
                    }
                }
                yield return null;
            }
            // This uses the same restore as the abandoned-intro path, so both ways out leave the
            // prop where it started, hidden.
            if (attached != null)
            {
                _mainScript.attacher.DetachItem();
                attached.transform.position = attachedPos;
                attached.transform.rotation = attachedRot;
                attached.propVisible = false;
            }
        }
    }
}
