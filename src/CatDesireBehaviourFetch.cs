/*
 * Holds fetch animation names set in the inspector and plays the wait and refuse sequences on an
 * animation queue. ResolveLinks must run before IntroToWait or RefuseToIdle, because those two
 * methods use the sequences it resolves.
 */
using UnityEngine;
using System;

[Serializable]
public class CatDesireBehaviourFetch {
    public string waitAnim;
    public string[] actions;
    public string refuseAnim;

    private GameCodeShared.AnimSequence m_waitSeq;
    private GameCodeShared.AnimSequence m_refuseSeq;

    public void ResolveLinks() {
        m_waitSeq = GameCodeShared.AnimSequence.ResolveLink(waitAnim);
        m_refuseSeq = GameCodeShared.AnimSequence.ResolveLink(refuseAnim);
    }

    public GameCodeShared.AnimSequenceInstance IntroToWait(AnimationQueue _queue) {
        return _queue.sequences.Push(m_waitSeq);
    }

    public GameCodeShared.AnimSequenceInstance RefuseToIdle(AnimationQueue _queue, GameCodeShared.AnimSequenceInstance _replace) {
        return _queue.sequences.ReplaceCurrent(_replace, m_refuseSeq);
    }
}
