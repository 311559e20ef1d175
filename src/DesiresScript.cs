/*
 * Tracks the cat's desire levels, raising them over time and lowering them when named actions are
 * applied. Awake copies inspector values into static fields once and builds a static index of
 * actions by name. It also turns queued mini-game results into actions and applies any action
 * requested for the scene start. Start either seeds the desires from the initial values or
 * advances them by the time spent out of game. It then picks fresh random rates and starts a
 * coroutine that keeps raising each desire, capped at 10.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using GameCodeShared;

/// <summary>
/// One effect of an action: it lowers a desire to setValue when the desire is higher, and may grant
/// XPRewardSize rewards of type XPOfType.
/// </summary>
[System.Serializable]
public class CatDesireActionEffect {
    public CatDesireID    desire;
    public float        setValue;
    public int          XPRewardSize;
    public XPRewardType XPOfType;
}

[System.Serializable]
public class CatDesireAction {
    public string                name;
    public UnlockableItemID      unlockableItem;
    public StackableItemID       stackableItem;
    public string                animSequence;
    public string[]              altAnimSequences;
    public string                particles;
    
    public CatDesireActionEffect[] effects;
    
    public bool                 notOnSceneStart;
    public bool                 startOffscreen;
}

public class DesiresScript : MonoBehaviour {
    public CatDesireAction[] actions;
    
    /// <summary>
    /// Out-of-game bounds in seconds. A desire's rate is 1 / (min + (max - min) * r) for a random r
    /// in [0,1), so with both at 43200 a desire rises by 1 per 43200 seconds away.
    /// </summary>
    public float baseDesireMinRecurrenceTime = 43200.0f;
    public float baseDesireMaxRecurrenceTime = 43200.0f;
    
    /// <summary>
    /// In-game bounds for each desire, which Awake copies into the static arrays indexed by
    /// CatDesireID.
    /// </summary>
    public float inGameThirstMinRecurrenceTime     = 900.0f;
    public float inGameThirstMaxRecurrenceTime     = 1200.0f;
    public float inGameHungerMinRecurrenceTime     = 900.0f;
    public float inGameHungerMaxRecurrenceTime     = 1200.0f;
    public float inGameDirtinessMinRecurrenceTime  = 900.0f;
    public float inGameDirtinessMaxRecurrenceTime  = 1200.0f;
    public float inGameAffectionMinRecurrenceTime  = 900.0f;  //For chat  
    public float inGameAffectionMaxRecurrenceTime  = 1200.0f; //and chat
    public float inGamePlayfulnessMinRecurrenceTime = 450.0f;
    public float inGamePlayfulnessMaxRecurrenceTime = 600.0f;
    
    /// <summary>
    /// The lowest m_playedness a mini-game result needs before it counts as PlayedGame or
    /// PlayedChallenge.
    /// </summary>
    public int ludonThreshold = 30;
    
    public float normalVisualDirtiness = 0.3f;
    public float maxVisualDirtiness = 1.5f;

    /// <summary>
    /// These values are used only when the cat state has not yet been initialised.
    /// </summary>
    public float initialThirst;
    public float initialHunger;
    public float initialDirtiness;
    public float initialAffection;
    public float initialPlayfulness;

    /// <summary>
    /// Name of an action to apply in the next Awake. ApplyAction sets it and Start clears it.
    /// </summary>
    private static string s_applyActionOnStartup;

    public DesiresScript() {
    }

    /// <summary>
    /// Set once the inspector values have been copied, so later instances do not overwrite the
    /// statics.
    /// </summary>
    static bool  s_valuesCopiedToStatic = false;
    
    static float s_baseDesireMinRecurrenceTime = 43200.0f; // 12 Hours in Seconds
    static float s_baseDesireMaxRecurrenceTime = 43200.0f; // 12 Hours in Seconds
    
    static float[] s_inGameDesireMinRecurrenceTime = new float[(int)CatDesireID.NumDesires];
    static float[] s_inGameDesireMaxRecurrenceTime = new float[(int)CatDesireID.NumDesires];
    
    static float s_normalVisualDirtiness = 0.3f;
    static float s_maxVisualDirtiness = 1.5f;
    
    static public int s_ludonThreshold = 30;
    
    /// <summary>
    /// Seconds of frame time to build up between desire increments. UpdateDesireRates recomputes
    /// it.
    /// </summary>
    static float s_timeBetweenUpdates  = 0.1f;

    // calculate random rate of change for each desire
    static float[] s_desireIncreaseRate = new float[(int)CatDesireID.NumDesires];

    /// <summary>
    /// While false, ContinuousIncrease stops adding time, so time spent paused is never added
    /// later.
    /// </summary>
    public static bool increaseDesiresOverTime = true;

    /// <summary>
    /// Shared across scenes and filled only while empty, so the first DesiresScript's actions are
    /// the ones indexed.
    /// </summary>
    static Dictionary<string, CatDesireAction> s_actionIndex = new Dictionary<string, CatDesireAction>();
    static System.Random s_random = new System.Random();

    /// <summary>
    /// Only records the name. Nothing is applied until the next Awake, and Start clears the
    /// request, so it lasts for one scene load.
    /// </summary>
    public static void ApplyAction(string _name) {
        s_applyActionOnStartup = _name;
    }

    /// <summary>
    /// Names that are not in the index are ignored.
    /// </summary>
    public static void ApplyActionNow(string _name, bool _forceXP) {
        CatDesireAction action = FindAction(_name);
        if (action != null) {
            ApplyActionToDesires(action, _forceXP);
        }
    }

    public static CatDesireAction GetNextAction() {
        if (s_applyActionOnStartup != null && s_applyActionOnStartup != string.Empty) { // explicit overrides default logic
            return FindAction(s_applyActionOnStartup);
        }

        return null;
    }

    /// <summary>
    /// Returns null for names missing from the index or mapped to null. The name must be non-null
    /// for the dictionary lookup.
    /// </summary>
    public static CatDesireAction FindAction(string _name) {
        CatDesireAction action;
        if (s_actionIndex.TryGetValue(_name, out action) && action != null) {
            return action;
        }
        return null;
    }

    /// <summary>
    /// Effects only ever lower a desire. An effect whose setValue is at or above the current level
    /// is skipped, including its XP. For example, with a desire at 7 and setValue 2, the desire
    /// becomes 2; with the desire at 1, it stays 1.
    /// </summary>
    static void ApplyActionToDesires(CatDesireAction _action, bool _forceXP) {
        CatStateStore catState = GameState.Cat;
        
        //This for loop figures out what effect to apply to a desire
        if (_action.effects != null) {
            foreach (CatDesireActionEffect effect in _action.effects) {
                if ((effect != null) && (catState.Desires[(int)effect.desire] > effect.setValue)) {
                    if (effect.XPRewardSize > 0) {
                        // XP is paid only when forced or when the cat has this desire, and this is
                        // checked before the value is lowered.
                        if (_forceXP || catState.HasDesire(effect.desire)) {
                            for (int count = 0; count < effect.XPRewardSize; ++count) {
                                GameController.GiveXPReward(effect.XPOfType);
                            }
                        }
                    }
                    
                    catState.Desires[(int)effect.desire] = effect.setValue;
                    // A new random in-game rate is drawn for the desire that was just satisfied.
                    s_desireIncreaseRate[(int)effect.desire] = NewDesireRate(effect.desire);
                }
            }
        }
    }

    /// <summary>
    /// Maps dirtiness to a visual amount between 0 and 1. With the defaults 0.3 and 1.5, a value of
    /// 0.5 gives 0.15, 1.25 gives Lerp(0.3, 1, 0.5) = 0.65, and 1.5 or more gives 1.
    /// </summary>
    public static float CalculateVisualDirtiness() {
        float value = GameState.Cat.Dirtiness;
        
        if (value <= 1.0f) {
            return value * s_normalVisualDirtiness;
        } else if (value < s_maxVisualDirtiness) {
            return Mathf.Lerp(s_normalVisualDirtiness, 1.0f, (value - 1.0f) / (s_maxVisualDirtiness - 1.0f));
        } else {
            return 1.0f;
        }
    }
   
    public void Awake() { //This is blocking so needs to happen during Awake, rather than Start, to avoid Dev error during loading
        if (actions != null && s_actionIndex.Count == 0) //Unfortunate hack but actions seems to get cleared and doesn't reload in time in the editor.
        {
            foreach (CatDesireAction action in actions) {
                if (action != null && action.name != null && action.name != string.Empty) {
                    // Dictionary.Add throws on a repeated key, so action names must be unique.
                    // Null or empty names are skipped.
                    s_actionIndex.Add(action.name, action);
                }
            }
        }

        if (!s_valuesCopiedToStatic) {
            s_baseDesireMaxRecurrenceTime = baseDesireMaxRecurrenceTime;
            s_baseDesireMinRecurrenceTime = baseDesireMinRecurrenceTime;
            
            s_inGameDesireMinRecurrenceTime[(int)CatDesireID.Thirst]      = inGameThirstMinRecurrenceTime;
            s_inGameDesireMaxRecurrenceTime[(int)CatDesireID.Thirst]      = inGameThirstMaxRecurrenceTime;
            
            s_inGameDesireMinRecurrenceTime[(int)CatDesireID.Hunger]      = inGameHungerMinRecurrenceTime;
            s_inGameDesireMaxRecurrenceTime[(int)CatDesireID.Hunger]      = inGameHungerMaxRecurrenceTime;
            
            s_inGameDesireMinRecurrenceTime[(int)CatDesireID.Dirtiness]   = inGameDirtinessMinRecurrenceTime;
            s_inGameDesireMaxRecurrenceTime[(int)CatDesireID.Dirtiness]   = inGameDirtinessMaxRecurrenceTime;
            
            s_inGameDesireMinRecurrenceTime[(int)CatDesireID.Affection]   = inGameAffectionMinRecurrenceTime;
            s_inGameDesireMaxRecurrenceTime[(int)CatDesireID.Affection]   = inGameAffectionMaxRecurrenceTime;
            
            s_inGameDesireMinRecurrenceTime[(int)CatDesireID.Playfulness] = inGamePlayfulnessMinRecurrenceTime;
            s_inGameDesireMaxRecurrenceTime[(int)CatDesireID.Playfulness] = inGamePlayfulnessMaxRecurrenceTime;
            
            s_normalVisualDirtiness = normalVisualDirtiness;
            s_maxVisualDirtiness = maxVisualDirtiness;
            
            s_ludonThreshold=ludonThreshold;
            
            s_valuesCopiedToStatic = true;
        }
        
        // The queue is drained completely. Results below this component's ludonThreshold are
        // dropped without effect.
        while (MiniGameSetup.GameResults.Count > 0) {
            MiniGameSetup.GameResult gameResult = MiniGameSetup.GameResults.Dequeue();
            
            if(gameResult.m_playedness >= ludonThreshold) {
                if (gameResult.m_wasChallenge) {
                    ApplyActionNow("PlayedChallenge", false);
                } else {
                    ApplyActionNow("PlayedGame", false);
                }
            }
        }
        
        // An action requested through ApplyAction is applied here unless it is marked
        // notOnSceneStart.
        CatDesireAction action2 = GetNextAction();
        if (action2 != null && action2.notOnSceneStart == false) {
            ApplyActionToDesires(action2, false);
        }
    }
    
    public void Start () {
        // Cleared after Awake has used it, so a request applies to a single scene start.
        s_applyActionOnStartup = null;

        float maxRecurr = s_baseDesireMaxRecurrenceTime;
        float minRecurr = s_baseDesireMinRecurrenceTime;
        
        CatStateStore catState = GameState.Cat;
        if (!catState.initialised) { //If it's our first time initialising do not reduce any desires, since time has passed does not equal the times the player experiences being away from the game.
            catState.Thirst = initialThirst;
            catState.Hunger = initialHunger;
            catState.Dirtiness = initialDirtiness;
            catState.Playfulness = initialPlayfulness;
            catState.Affection = initialAffection;
            catState.initialised = true;
            
            GameState.DrainOutOfGameTime(); // discard stored away game time!
        } else {
            // Draining resets the stored away time, so each away period is counted once.
            float outOfGameTimeSeconds = GameState.DrainOutOfGameTime();
            
            // calculate how much each desire should change and then update it
            for (int desireID = 0; desireID < (int)CatDesireID.NumDesires; ++desireID) {
                float instChangeRate;
                if (catState.OutOfGameDesireRatesValid) {
                    // These rates were rolled at the end of the previous Start, so one rate covers
                    // the whole away period.
                    instChangeRate = catState.OutOfGameDesireRates[desireID];
                } else {
                    instChangeRate = 1.0f / (minRecurr + (maxRecurr - minRecurr) * (float)s_random.NextDouble()); // same as the change rate that would have been used when in-game
                }
                
                // For example, a rate of 1/43200 over 21600 seconds away adds 0.5, and the result
                // is capped at 10.
                catState.Desires[desireID] = Mathf.Min(10.0f, catState.Desires[desireID] + outOfGameTimeSeconds * instChangeRate);
            }
        }
        
        // calculate random rates of change for when we're out of game - the next time we run this, the game time will have passed so we can use
        // these rates in the calcs above:
        for (int desireID = 0; desireID < (int)CatDesireID.NumDesires; ++desireID) {
            // Rolled now and stored in the cat state for the next Start.
            catState.OutOfGameDesireRates[desireID] = 1.0f / (minRecurr + (maxRecurr-minRecurr) * (float)s_random.NextDouble());
        }
        catState.OutOfGameDesireRatesValid = true;
        
        // Must run before the coroutine starts so that it uses the current rates and interval.
        UpdateDesireRates();
        // increase the desires over time
        StartCoroutine(ContinuousIncrease());
    }    
    
    static float NewDesireRate(CatDesireID _desire) {
        // For example, with min 900, max 1200 and r = 0.5 the rate is 1/1050, so the desire rises
        // by 1 in 1050 seconds of play.
        return 1.0f / (s_inGameDesireMinRecurrenceTime[(int)_desire] + (s_inGameDesireMaxRecurrenceTime[(int)_desire] - s_inGameDesireMinRecurrenceTime[(int)_desire])*(float)s_random.NextDouble());
    }
    
    /// <summary>
    /// Shrinks every in-game recurrence to 20 to 30 seconds and rerolls the rates. The update
    /// interval becomes (20 + 30) * 0.0005 = 0.025 seconds.
    /// </summary>
    static public void NeedyCheat() {
        for (int desireID = 0; desireID < (int)CatDesireID.NumDesires; ++desireID) {
            s_inGameDesireMinRecurrenceTime[desireID]= 20.0f;
            s_inGameDesireMaxRecurrenceTime[desireID]= 30.0f;
        }
        
        UpdateDesireRates();
    }
    
    static private void UpdateDesireRates() {
        //Update the rates of change.
        for (int desireID = 0; desireID < (int)CatDesireID.NumDesires; ++desireID) {
            s_desireIncreaseRate[desireID] = NewDesireRate((CatDesireID)desireID);
        }
        // The interval follows thirst's bounds: with the defaults, (900 + 1200) * 0.0005 = 1.05
        // seconds.
        s_timeBetweenUpdates = (s_inGameDesireMinRecurrenceTime[(int)CatDesireID.Thirst] + s_inGameDesireMaxRecurrenceTime[(int)CatDesireID.Thirst])*0.0005f;
    }
    
    /// <summary>
    /// Although static, it runs on the MonoBehaviour that started it and stops with that object.
    /// </summary>
    static public IEnumerator ContinuousIncrease() {
        CatStateStore catState = GameState.Cat; // speed optimisation
        
        float accumulatedTime = 0;
        while (true) {
            if (increaseDesiresOverTime) {
                // Time is applied in batches. Once more than the interval has built up, each
                // desire gains the built-up time times its rate, capped at 10, and the total
                // restarts from zero.
                if (accumulatedTime > s_timeBetweenUpdates) {
                    for (int i = 0; i < (int)CatDesireID.NumDesires; ++i)  {
                        catState.Desires[i] = Mathf.Min(10.0f, catState.Desires[i] + accumulatedTime * s_desireIncreaseRate[i]);
                    }
                    accumulatedTime = 0;
                }
                
                // update the time
                accumulatedTime += Time.deltaTime;
            }
            
            // Waits one frame.
            yield return null;
        }
    }
}
