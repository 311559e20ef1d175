using UnityEngine;
using System;

using System.Collections.Generic;

using GestureLib;
using GameCodeShared;

/// <summary>
/// Picks look targets by weighted random choice and drives the HeadLookController every frame. It
/// needs that controller on the same object and throws in Awake without it.
/// </summary>
public class HeadLookBehaviour : MonoBehaviour
{    
    public class Target
    {
        public Target(float _minDuration, float _randDuration, Vector3 _worldPosition, int _selectionWeight, bool _active)
        {
            MinDuration = _minDuration;
            RandDuration = _randDuration;
            WorldPosition = _worldPosition;
            SelectionWeight = _selectionWeight;
            m_active = _active;
        }

        public Target(float _minDuration, float _randDuration, Vector3 _worldPosition, int _selectionWeight)
            : this(_minDuration, _randDuration, _worldPosition, _selectionWeight, true)
        {
        }

        /// <summary>
        /// Active stays true through the field default. Weight 0 means the weighted pick never
        /// chooses this target.
        /// </summary>
        public Target()
        {
            MinDuration = 0f;
            RandDuration = 0f;
            WorldPosition = Vector3.zero;
            SelectionWeight = 0;
        }
        
        public float MinDuration { get; set; }
        public float RandDuration { get; set; }
        public Vector3 WorldPosition { get; set; }
        public int SelectionWeight { get; set; }

        private bool m_active = true;
        public bool Active
        {
            get { return m_active; }

            set {
                // Notifies only when the value really changes and an owner is set, so constructors
                // and unowned targets never notify.
                bool stateChanged = (Owner != null) && (value != m_active);

                m_active = value;
    
                if(stateChanged)
                {
                    Owner.OnTargetChanged(this);
                }
            }
        }

        // Not that we've told you...
        internal HeadLookBehaviour Owner {get;set;}
    }

    private Target m_activeTarget;
    private float m_targetTimeRemaining;
    private List<Target> m_targets = new List<Target>();
	private System.Random m_random = new System.Random();
    private HeadLookController m_controller = null;
    private Target m_nullTarget;

    public Target activeTarget
    {
        get { return m_activeTarget; }
    }

    public void Awake()
    {
        m_controller = GetComponent<HeadLookController>();
        if(m_controller == null)
        {
            throw new InvalidOperationException("No head look controller component found");
        }

        // Starts inactive, so the weighted pick skips it until it is made active or forced in.
        m_nullTarget = new Target(1f, 0f, Vector3.zero, 1, false);
        m_nullTarget.Owner = this;
        m_targets.Add(m_nullTarget);
    }

    public void Update()
    {
        UpdateTarget(Time.deltaTime);

        // Tell the controller what to do
        if (m_activeTarget == null || (m_activeTarget == m_nullTarget))
        {
            m_controller.FadeOut();
        }
        else
        {
            // Pushed every frame, so moving WorldPosition takes effect on the next Update.
            m_controller.Target = m_activeTarget.WorldPosition;
        }
    }

    // Add a new target.
	// It is used straight away if there is no current target and it is active,
	// or always when _forceActive is set.
    public Target AddTarget(Target _newTarget, bool _forceActive)
    {
        // Owner is set here so that later Active changes reach OnTargetChanged.
        m_targets.Add(_newTarget);
        _newTarget.Owner = this;

        // We only jump to a singular new target if we don't already have one
        if(_forceActive || (m_activeTarget == null && _newTarget.Active))
        {
            NewTarget(_newTarget);
        }

        return _newTarget;
    }

    public void RemoveTarget(Target _target)
    {
        m_targets.Remove(_target);
    }

    // This returns the null target: this object serves as a signal to do nothing for a random amount of time.
    public Target NullTarget
    {
        get { return m_nullTarget; }
    }

    // Pick a new cat head look target from the available targets
    private void UpdateTarget(float _timeElapsed)
    {
        // With no target nothing is picked here. OnTargetChanged restarts selection when a target
        // becomes active.
        if (m_activeTarget == null) return;

        m_targetTimeRemaining -= _timeElapsed;

        if(m_targetTimeRemaining < 0f)
        {
           // Pick a different target, based on the available weights
            NewTarget(m_activeTarget);

            // Restarting the current target's timer first means it is kept with a fresh duration
            // when no other active target has weight.
            int total_weight = 0;
            foreach (HeadLookBehaviour.Target t in m_targets)
            {
                if (t.Active && (t != m_activeTarget))
                {
                    total_weight += t.SelectionWeight;
                }
            }

            // Next(0) returns 0 and then nothing matches below. Example: weights 2 and 3 give n in
            // 0..4, where 0-1 picks the first and 2-4 the second.
            int n = m_random.Next(total_weight);

            int target_selection_count = 0;
            foreach (HeadLookBehaviour.Target t in m_targets)
            {
                if (t.Active && (t != m_activeTarget))
                {
                    target_selection_count += t.SelectionWeight;
                    if (target_selection_count > n)
                    {
                        NewTarget(t);
                        break;
                    }
                }
            }

            // handle inactivity
            if (m_activeTarget != null)
            {
                // Drops a current target that went inactive and got no replacement.
                if(!m_activeTarget.Active)
                {
                    m_activeTarget = null;
                }
            }
        }
    }

    private void NewTarget(Target _target)
    {
        m_activeTarget = _target;
        if (_target != null)
        {
            // Example: MinDuration 2 and RandDuration 3 give 2 to just under 5 seconds. The null
            // target holds for exactly 1 second.
            m_targetTimeRemaining = _target.MinDuration + (float)m_random.NextDouble() * _target.RandDuration;
        }
    }

    internal void OnTargetChanged(Target _target)
    {
        // If our target goes inactive, switch to a new one as soon as possible.
        if(_target == m_activeTarget && !_target.Active)
        {
            // Pushes the remaining time below zero so the switch happens now rather than when the
            // timer runs out.
            UpdateTarget(m_targetTimeRemaining + 1f);
        }

        // If no current target and the chosen target becomes active, use it.
        if(m_activeTarget == null && _target.Active)
        {
            NewTarget(_target);
        }
    }
}
