public class TricksChallengeGUI : ITricksGUI
{
    //////////////////////////////////////////////////////////////////////////
    // CONSTANTS
    protected const bool c_displayPreviousTrick = true;
    protected const int c_maxUpcomingTricksToDisplay = 3;
    protected const float c_smallIconScreenHeightProp = 0.125f;
    protected const float c_largeIconSizeMult = 2.0f;
    protected const float c_iconSeparationMult = 0.4f;
    protected const float c_separatorSeparationMult = 0.11f;
    protected const float c_alphaDiff = 0.2f;
    protected const float c_offsetCorrection = 2.0f;
    protected const float c_moveDuration = 0.5f;

    //////////////////////////////////////////////////////////////////////////
    // ENUMS
    private enum IconDisplayType
    {
        Small,
        Large,
        Separator
    }
    
    //////////////////////////////////////////////////////////////////////////
    // AGGREGATE CLASSES
    
    /// <summary>
    /// Custom banner to contain a variable icon background
    /// </summary>
    private class IconBanner : GUIEngine.GUIBanner
    {
        //////////////////////////////////////////////////////////////////////////
        // ENUMS
        public enum BackgroundType
        {
            Default,
            Correct,
            Incorrect
        }
        
        //////////////////////////////////////////////////////////////////////////
        // MEMBERS
        GUIEngine.GUIEffect m_replaceBackgroundEffect_Correct;
        GUIEngine.GUIEffect m_replaceBackgroundEffect_Incorrect;
        
        GUIEngine.GUIObject m_correctBackground;
        GUIEngine.GUIObject m_incorrectBackground;

        //////////////////////////////////////////////////////////////////////////
        // FUNCTIONS

        /// <summary>
        /// Constructor
        /// </summary>
        public IconBanner(GUIEngine.GUIImage _background, GUIEngine.GUIImage _correctBackground, GUIEngine.GUIImage _incorrectBackground)
            : base(_background, null)
        {
            m_correctBackground = AddBackground(_correctBackground, out m_replaceBackgroundEffect_Correct);
            m_incorrectBackground = AddBackground(_incorrectBackground, out m_replaceBackgroundEffect_Incorrect);
        }

        /// <summary>
        /// Gets the given background (assumed to be completely transparent at this stage) ready to be
        /// manually positioned, and potentially animated.
        /// </summary>
        private GUIEngine.GUIImage AddBackground(GUIEngine.GUIImage _background, out GUIEngine.GUIEffect o_effect)
        {
            // Overlays start invisible and only appear through their 0-to-1 fade effect, with 0.25
            // s transitions.
            _background.Alpha = 0.0f;
            Layout.Add(_background, GUIEngine.GUILocation.Centre);
            o_effect = new GUIEngine.GUIFadeInOutEffect(0.0f, 1.0f);
            _background.AddEffect(o_effect);
            o_effect.SetTransitionDurations(0.25f);
            return _background;
        }
        
        /// <summary>
        /// Fade in the given background and fade out the others.
        /// </summary>
        public void ShowBackground(BackgroundType _background)
        {
            // Transition into the requested background
            m_replaceBackgroundEffect_Correct.Show(_background == BackgroundType.Correct);
            m_replaceBackgroundEffect_Incorrect.Show(_background == BackgroundType.Incorrect);
        }
        
        /// <summary>
        /// Set the given background immediately and its effect appropriately,
        /// with its transition timings reset
        /// </summary>
        public void SetBackground(BackgroundType _background)
        {
            // Set and Reset jump each fade effect to its end state. Alpha is also written directly
            // so the change is visible at once.
            if (_background == BackgroundType.Correct)
            {
                m_replaceBackgroundEffect_Correct.Set();
                m_replaceBackgroundEffect_Incorrect.Reset();
                
                m_correctBackground.Alpha = 1.0f;
                m_incorrectBackground.Alpha = 0.0f;
            }
            else
            {
                m_replaceBackgroundEffect_Correct.Reset();

                m_correctBackground.Alpha = 0.0f;

                if (_background == BackgroundType.Incorrect)
                {
                    m_replaceBackgroundEffect_Incorrect.Set();
                    
                    m_incorrectBackground.Alpha = 1.0f;
                }
                else
                {
                    m_replaceBackgroundEffect_Incorrect.Reset();
                    
                    m_incorrectBackground.Alpha = 0.0f;
                }
            }
        }
    }
    

    /// <summary>
    /// Transition animation of a class that fades in, moves and visibly resizes, ending with a fade-out as appropriate.
    /// </summary>
    public class IconSlideFadeScaleEffect : GUIEngine.GUIBasicEffect
    {
        //////////////////////////////////////////////////////////////////////////
        // MEMBERS
        private bool m_fastMovement;
        private float m_slowDuration;
        
        private System.Action<bool> m_onCompleteFunction;

        ///////////////////////////////////////////////////////////////////////////
        // INTERFACE
        
        /// <summary>
        /// Constructor
        /// </summary>
        public IconSlideFadeScaleEffect(float _duration,
                             UnityEngine.Vector2 _fromPosition,
                             UnityEngine.Vector2 _toPosition,
                             
                             float _fromAlpha,
                             float _toAlpha,
                             
                             float _fromScale,
                             float _toScale,
                             
                             System.Action<bool> _onComplete)
        {
            ControlOwnerVisible = false;
            
            m_onCompleteFunction = _onComplete;
            
            m_slowDuration = _duration;
            
            SetTransitionDurations(_duration);
            
            SetKeyAlphas(new float[] { _fromAlpha, _toAlpha });
            SetKeyTranslations(new UnityEngine.Vector2[] { _fromPosition, _toPosition });
            SetKeyScales(new float[] { _fromScale, _toScale });
        }
        
        /// <summary>
        /// Reset the animation to start on its first or last keyframe.
        /// </summary>
        /// <param name="_forwards"> If forwards, start on first frame; otherwise start on last frame.</param>
        public void Reset(bool _forwards, bool _fast)
        {
            if (_forwards)
            {
                // Reset starts on the first keyframe; Set starts on the last so the effect can
                // play backwards.
                this.Reset();
            }
            else
            {
                this.Set();
            }
            
            // Durations are rewritten only when the speed flag changes. The constructor's
            // durations match the initial slow state: m_fastMovement starts false.
            if (_fast != m_fastMovement)
            {
                m_fastMovement = _fast;
                // Fast steps take half the slow duration, e.g. 0.25 s when c_moveDuration is 0.5.
                SetTransitionDurations((_fast ? 0.5f : 1.0f) * m_slowDuration);
            }
        }
        
        /// <summary>
        /// Called when the effect's outbound animation finishes.
        /// Used to remove the icon from the effect.
        /// </summary>
        public override void OnOutboundEnd()
        {
            base.OnOutboundEnd();
            // false reports a backwards step to OnEffectComplete.
            m_onCompleteFunction.Invoke(false);
        }

        /// <summary>
        /// Called when the effect's inbound animation finishes.
        /// Used to move ourselves onto the longer chain, as requested.
        /// </summary>
        public override void OnInboundEnd()
        {
            base.OnInboundEnd();
            // true reports a forwards step to OnEffectComplete.
            m_onCompleteFunction.Invoke(true);
        }

        /// <summary>
        /// How far into this transition are we, according to the given phase?
        /// </summary>
        public override float InboundPhaseMap(float _phase)
        {
            // Slow movement eases out, 1-(1-p)^2; for example p = 0.5 maps to 0.75. Fast movement
            // stays linear so chained steps run smoothly into each other.
            return m_fastMovement ? _phase : 1.0f - (1.0f - _phase) * (1.0f - _phase);
        }

        /// <summary>
        /// How far out of this transition are we, according to the given phase?
        /// </summary>
        public override float OutboundPhaseMap(float _phase)
        {
            // Slow movement eases in, p^2; for example p = 0.5 maps to 0.25.
            return m_fastMovement ? _phase : _phase * _phase;
        }
    }
    
    
    //////////////////////////////////////////////////////////////////////////
    // MEMBERS
    protected GUIEngine.GUIBanner m_trickIconsContainer;
    protected GUIEngine.GUIBanner m_trickNameBanner;
    protected MiniGameScoringGUI m_scoringGUI;
    
    protected MiniGameScoringRow m_scoreRow;
    protected MiniGameScoringRow m_timeRow;
    
    protected GUIEngine.GUIBanner m_failureBanner;
    
    protected System.Collections.Generic.List<GUIEngine.GUIObject> m_tricksImages = null;
    
    protected bool m_displayFailureReason;
    
    protected System.Collections.Generic.Dictionary<int, IconSlideFadeScaleEffect> m_effects = null;
    
    protected int m_currentIconIndex = -2;
    protected int m_targetIconIndex = -2;
    
    protected int m_currentTrickIndex = -2;
    
    protected int m_effectsPlaying = 0;
    
    protected string m_statusText = null;
    protected string m_trickName = null;
    
    protected UnityEngine.Vector2 c_offsetScreenProp = new UnityEngine.Vector2(-2.0f, 1.0f) * c_smallIconScreenHeightProp;
    
    //////////////////////////////////////////////////////////////////////////
    // FUNCTIONS

    /// <summary>
    /// Shuffle ourselves on ready to begin
    /// </summary>
    public void Init(bool _timed,
                     bool _tutorialMode,
                     bool _debugMode)
    {
        float bannerWidth = UnityEngine.Screen.height * c_smallIconScreenHeightProp * 7.1f;
        
        m_trickIconsContainer = new GUIEngine.GUIBanner(null, null);
        m_trickIconsContainer.ASize = new UnityEngine.Vector2(bannerWidth, UnityEngine.Screen.height * c_smallIconScreenHeightProp * c_largeIconSizeMult);
        FrontEnd.GUI.Add(m_trickIconsContainer, GUIEngine.GUILocation.BottomLeft);
        
        // If not in the tutorial, create the score banner:
        if (!_tutorialMode)
        {
            m_scoringGUI = new MiniGameScoringGUI();
            m_scoringGUI.Init(true, true);
            
            m_scoreRow = m_scoringGUI.CreateNewRow(FrontEnd.GUI.Local("GUI_Score"), MiniGameScoringRow.AlignType.Right, MiniGameScoringRow.AlignType.Right);
            m_scoreRow.SetFormat(MiniGameScoringRow.FormatType.ScoreLarge);

            m_timeRow = m_scoringGUI.CreateNewRow(FrontEnd.GUI.Local("GUI_Time"), MiniGameScoringRow.AlignType.Right, MiniGameScoringRow.AlignType.RightFixedDP);
            m_timeRow.SetFormat(MiniGameScoringRow.FormatType.Time);
        }
        
        // Failure text is shown only in tutorial or debug mode.
        m_displayFailureReason = _tutorialMode || _debugMode;

        EffectsSetup();
    }

    /// <summary>
    /// Advance our animation and make any state changes if appropriate
    /// </summary>
    public void Advance()
    {
        // Are there no effects playing at the moment? Am I targeting a new state? Am I NOT at the target state?
        if (m_effectsPlaying == 0 && m_targetIconIndex >= 0 && m_currentIconIndex != m_targetIconIndex)
        {
            // Then we should begin some effects to progress us along our path!
            PlayIconEffects();
        }
    }
    
    /// <summary>
    /// Respond to a new sequence - give each header trick an icon to represent itself
    /// </summary>
    /// <param name="_getTrick"> A function to get the trick at a given index.
    ///                          Tricks at odd indices correspond to the tricks..
    ///                          Tricks at even indices correspond to the realplaces required between tricks. </param>
    public void OnSequenceChanged(System.Func<int, TrickSequenceElement> _getTrick)
    {
        // Even indices hold separators (or null), odd indices hold trick icons. The first trick is
        // at index 1.
        m_currentTrickIndex = 1;
        m_currentIconIndex = m_targetIconIndex = -1;
        
        if (m_tricksImages == null)
        {
            m_tricksImages = new System.Collections.Generic.List<GUIEngine.GUIObject>(32);
        }
        m_tricksImages.Clear();
        
        GUIEngine.GUIImage defaultBackground = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_Trick_Background_LargeIcon"));
        GUIEngine.GUIImage correctBackground = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_Trick_Background_LargeIcon - Active"));
        GUIEngine.GUIImage incorrectBackground = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_Trick_Background_LargeIcon - Failed"));
        
        GUIEngine.GUIImage separatorImage = GetImage(GameCodeShared.TrickID.SequenceStart.ToString());
        
        float iconHeight = c_smallIconScreenHeightProp * UnityEngine.Screen.height;
        
        TrickSequenceElement realPlace, trick = null;
        int i = 0;
        // The sequence ends at the first null trick. The list length is therefore always even, and
        // index 0 is always null because nothing precedes the first trick.
        while (true)
        {
            trick = _getTrick(i * 2 + 1);
            realPlace = _getTrick(i * 2);   // May be null
            
            if (trick == null)
            {
                break;
            }
            
            if (realPlace != null)
            {
                GUIEngine.GUIImage separator = new GUIEngine.GUIImage(separatorImage);
                separator.AHeight = iconHeight;
                
                m_tricksImages.Insert(i * 2, i == 0 ? null : separator);
            }
            else
            {
                m_tricksImages.Insert(i * 2, null);
            }

            // Each icon gets its own copies of the background images rather than sharing one
            // object.
            GUIEngine.GUIImage tmpCorrectBackground = new GUIEngine.GUIImage(correctBackground);
            tmpCorrectBackground.AHeight = iconHeight;

            GUIEngine.GUIImage tmpIncorrectBackground = new GUIEngine.GUIImage(incorrectBackground);
            tmpIncorrectBackground.AHeight = iconHeight;

            IconBanner icon = new IconBanner(new GUIEngine.GUIImage(defaultBackground), tmpCorrectBackground, tmpIncorrectBackground);
            icon.AHeight = iconHeight;
            
            GUIEngine.GUIImage trickIcon = GetImage(trick.m_hideIcon ? "Mystery" : trick.m_id.ToString());
            
            UnityEngine.Vector2 iconSize = trickIcon.Size;
            
            // The trick image is fitted inside the banner at 80% of the tighter axis, keeping its
            // aspect ratio. For example, a 200x100 image in a 100x100 banner scales by 0.4 to
            // 80x40.
            float scale = 0.8f * System.Math.Min(icon.Size.x/iconSize.x, icon.Size.y/iconSize.y);
            trickIcon.ASize = iconSize * scale;

            icon.Layout.Add(trickIcon, GUIEngine.GUILocation.Centre);
            
            m_tricksImages.Insert(i * 2 + 1, icon);
            
            ++i;
        }
    }
    
    /// <summary>
    /// A new trick was correct!
    /// </summary>
    /// <param name="_newIndex"> New trick index on the sequence. </param>
    public void OnTrickCorrect(int _newIndex)
    {
        // Past the end of the sequence there is no icon to mark.
        if (m_currentTrickIndex < m_tricksImages.Count)
        {
            IconBanner currentTrick = m_tricksImages[m_currentTrickIndex] as IconBanner;
            
            currentTrick.ShowBackground(IconBanner.BackgroundType.Correct);
            
            m_currentTrickIndex = _newIndex;
            
            // The trick name is hidden until OnReadyForTrick shows the next one.
            SetTrickName(null);
        }
    }
    
    /// <summary>
    /// The current trick has failed!
    /// </summary>
    /// <param name="_newIndex"> New trick index on the sequence. </param>
    public void OnTrickIncorrect(int _newIndex)
    {
        if (m_currentTrickIndex < m_tricksImages.Count)
        {
            IconBanner currentTrick = m_tricksImages[m_currentTrickIndex] as IconBanner;
            
            currentTrick.ShowBackground(IconBanner.BackgroundType.Incorrect);
            
            // Allow our user to fail more than one trick in a row, they just need to be updating their failure reason:
            if (_newIndex < m_currentTrickIndex)
            {
                // It is unlikely that the following trick is failed, we want to get on with the next real place stint regardless:
                // desired
                //  [fail] [fail] __ [next]
                //  [ttf ] [fail] __ [real]
                // undesired
                // [fail] [fail] __ [fail]
                // [ttf ] [fail] __ [ttf ]
                currentTrick = m_tricksImages[m_currentTrickIndex - 2] as IconBanner;
                // Assumes the sequence has a trick two slots before the current one.
                currentTrick.ShowBackground(IconBanner.BackgroundType.Incorrect);
                
                // If we're currently catching up to the current trick index, the just-failed stint will still
                // be being displayed, and just set to "correct".
                // We want to show it as failed here instead:
                if ((m_currentIconIndex < m_currentTrickIndex) && (_newIndex < m_currentIconIndex))
                {
                    // Jeez. OK, that would look weird, so let's also make the real place look failed here too.
                    // desired
                    //       __ [fail]
                    //  ttf  __ [real]
                    currentTrick = m_tricksImages[m_currentIconIndex - 2] as IconBanner;
                    currentTrick.ShowBackground(IconBanner.BackgroundType.Incorrect);
                }

               
                m_currentTrickIndex = _newIndex;
                
                // Remove any big trick title text currently displaying:
                SetTrickName(null);
            }
        }
    }
    
    /// <summary>
    /// A new trick is ready, and we should display it.
    /// </summary>
    /// <param name="_getTrick"> A function to get the trick at a given index.
    ///                          Tricks at odd indices correspond to the tricks.
    ///                          Tricks at even indices correspond to the realplaces required between tricks. </param>
    public void OnReadyForTrick(System.Func<int, TrickSequenceElement> _getTrick)
    {
        // The display is already on the current trick, so only the background colours need
        // refreshing.
        if (m_currentTrickIndex != -2 && m_currentIconIndex == m_currentTrickIndex)
        {
            ResetIconColours();
            return;
        }

        // -2 means no sequence has been received yet.
        if (m_currentTrickIndex == -2)
        {
            return;
        }
        
        //  For the initial set up:
        if (m_currentIconIndex == -1)
        {
            //  Create and add the initial few icons onto a banner above the player
            ResetIcons(m_currentTrickIndex);
        }
        else
        {
            //  Begin sending the new combination of icons in the requested direction
            StartIconEffects();
        }

        // While status text is shown it replaces the trick name.
        if (m_statusText == null)
        {
            // Remove any big trick title text currently displaying:
            ClearBanner(ref m_trickNameBanner, 0.0f);

            TrickSequenceElement upcomingTrick = _getTrick(m_currentTrickIndex);
            SetTrickName(upcomingTrick != null ? upcomingTrick.m_id.ToString() : null);
        }
    }
    
    protected void SetTrickName(string _name)
    {
        m_trickName = _name;
        
        // While status text is shown the name is only stored. UpdateStatusText(null) brings it
        // back.
        if (m_statusText == null)
        {
            ClearBanner(ref m_trickNameBanner, 0);
            
            if (m_trickName != null)
            {
                m_trickNameBanner = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, FrontEnd.GUI.Local("GUI_" + m_trickName) + "\n"));
                m_trickNameBanner.Colour = GUIEngine.GUIColour.Yellow;
                FrontEnd.GUI.Add( m_trickNameBanner, GUIEngine.GUILocation.Bottom);
            }
        }
    }
    
    /// <summary>
    /// Initialise the slide, fade, and scale effects used to position and animate icon images
    /// </summary>
    protected void EffectsSetup()
    {
        if (m_effects == null)
        {
            m_effects = new System.Collections.Generic.Dictionary<int, IconSlideFadeScaleEffect>();
        }
        else
        {
            m_effects.Clear();
        }
        
        float height = c_smallIconScreenHeightProp * UnityEngine.Screen.height;
        
        UnityEngine.Vector2 stintOffset = new UnityEngine.Vector2(1.0f + c_iconSeparationMult, 0.0f) * height;
        UnityEngine.Vector2 diagonalOffset = new UnityEngine.Vector2(1.0f, -1.0f) * c_largeIconSizeMult/4.0f * height;
        UnityEngine.Vector2 largeMovementOffset = new UnityEngine.Vector2(2.0f + c_iconSeparationMult, 0.0f) * height;
        UnityEngine.Vector2 iconPosition = new UnityEngine.Vector2(0.5f - c_iconSeparationMult, 0.0f) * height;
        UnityEngine.Vector2 largePosition;
        UnityEngine.Vector2 separatorPosition = new UnityEngine.Vector2(1.21f, 0.0f) * height;
        
        // Each key is an offset in m_tricksImages from the current icon: even keys are trick
        // icons, odd keys are the separators between them. The keys must stay in step with the
        // index arithmetic in PlayIconEffects and OnEffectComplete.
        int i = -2;
        float alpha = 1.0f;

        // Previous icon sliding along, small at both start and end
        m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                             iconPosition + stintOffset,
                                             iconPosition,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             OnEffectComplete));

        // Separator before the current icon
        m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                             separatorPosition + stintOffset,
                                             separatorPosition,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             OnEffectComplete));
        
        iconPosition += stintOffset;
        separatorPosition += stintOffset;
        
        largePosition = iconPosition + stintOffset + diagonalOffset;
        // Current icon leaving its large position: large at start, small at end
        m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                             largePosition,
                                             iconPosition,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             c_largeIconSizeMult,
                                             1.0f,
                                             
                                             OnEffectComplete));
        // Separator after the current icon
        m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                             separatorPosition + largeMovementOffset,
                                             separatorPosition,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             1.0f,
                                             1.0f,
                                             
                                             OnEffectComplete));
        
        iconPosition += largeMovementOffset;
        separatorPosition += largeMovementOffset;
        
        alpha -= c_alphaDiff;
        // Next icon entering the large position: small at start, large at end
        m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                             iconPosition + stintOffset,
                                             largePosition,
                                             
                                             alpha,
                                             1.0f,
                                             
                                             1.0f,
                                             c_largeIconSizeMult,
                                             
                                             OnEffectComplete));
        
        iconPosition += stintOffset;
        
        // The loop adds keys 3 to 8, so the dictionary holds keys -2 to 8. The upcoming icons
        // start at alpha 0.6, 0.4 and 0.2 and brighten by c_alphaDiff, which matches the
        // 0.8/0.6/0.4 alphas ResetIcons gives icons 2, 4 and 6 slots ahead.
        while (i < 8)
        {
            alpha -= c_alphaDiff;
            
            // Separator sliding along
            m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                                 separatorPosition + stintOffset,
                                                 separatorPosition,
                                                 
                                                 1.0f,
                                                 1.0f,
                                                 
                                                 1.0f,
                                                 1.0f,
                                                 
                                                 OnEffectComplete));

            // Upcoming icon sliding along and brightening
            m_effects.Add(i++, new IconSlideFadeScaleEffect(c_moveDuration,
                                                 iconPosition + stintOffset,
                                                 iconPosition,
                                                 
                                                 alpha,
                                                 alpha + c_alphaDiff,
                                                 
                                                 1.0f,
                                                 1.0f,
                                                 
                                                 OnEffectComplete));
            
            iconPosition += stintOffset;
            separatorPosition += stintOffset;
        }
    }
    
    /// <summary>
    /// Fresh out of the box
    /// </summary>
    protected void ResetIcons(int _targetIndex)
    {
        m_trickIconsContainer.Clear();
        m_currentTrickIndex = m_currentIconIndex = _targetIndex;
        if (m_currentTrickIndex < m_tricksImages.Count)
        {
            // X positions are in units of small icon height. A previous icon takes one unit before
            // the large icon. For example, with a previous trick: 1.5 -> 2.5 after it, 2.9 after
            // the gap, then the large icon ends at 4.9.
            float xMultStart = c_maxUpcomingTricksToDisplay - 0.5f;
            
            if (m_currentTrickIndex > 1)
            {
                --xMultStart;
                AddIcon(m_currentTrickIndex - 2, IconDisplayType.Small, 1.0f, ref xMultStart);
                if (m_tricksImages[m_currentTrickIndex - 1] != null)
                {
                    AddIcon(m_currentTrickIndex - 1, IconDisplayType.Separator, 1.0f, ref xMultStart);                
                }
            }
            xMultStart += c_iconSeparationMult;
            
            AddIcon(m_currentTrickIndex, IconDisplayType.Large, 1.0f, ref xMultStart);
            
            int count = 0;
            // Upcoming icons fade by c_alphaDiff per slot: 0.8, 0.6, 0.4.
            int offset = m_currentTrickIndex + 2; // First real place after the display icon
            while (count < c_maxUpcomingTricksToDisplay)
            {
                if (offset >= m_tricksImages.Count)
                {
                    // No more icons!
                    break;
                }
                
                if (m_tricksImages[offset - 1] != null)
                {
                    AddIcon(offset - 1, IconDisplayType.Separator, 1.0f, ref xMultStart);
                }
                
                xMultStart += c_iconSeparationMult;

                AddIcon(offset, IconDisplayType.Small, 1.0f - c_alphaDiff * ++count, ref xMultStart);

                offset += 2;
            }
        }
    }

    /// <summary>
    /// Update which icons are active & manage our GUIEffect properties
    /// </summary>
    protected void StartIconEffects()
    {
        // Store wherever we've just arrived:
        m_targetIconIndex = m_currentTrickIndex;
        
        if (m_effectsPlaying == 0)
        {
            PlayIconEffects();
        }
    }
    
    private void PlayIconEffects()
    {
        // More than one stint to travel, e.g. from icon 1 to 7, switches to linear timing at half
        // duration. Advance then chains the steps quickly one stint at a time.
        bool fast = (System.Math.Abs(m_currentIconIndex - m_targetIconIndex) > 2);

        bool forwards = m_currentIconIndex < m_targetIconIndex;
        
        if (forwards)
        {
            // Remove the last icon and stretch over
            int offset = m_currentIconIndex + 2 * (c_maxUpcomingTricksToDisplay + 1);
            if (m_tricksImages.Count > offset)
            {
                float xMult = 0;
                
                if (m_tricksImages[offset - 1] != null)
                {
                    AddIcon(offset - 1, IconDisplayType.Separator, 0.0f, ref xMult);
                }
                AddIcon(offset, IconDisplayType.Small, 0.0f, ref xMult);
            }
        }
        else
        {
            // Remove the previous icon
            int offset = m_currentIconIndex - 4;
            if (offset > 0)
            {
                float xMult = 0;
                
                if (m_tricksImages[offset + 1] != null)
                {
                    AddIcon(offset + 1, IconDisplayType.Separator, 1.0f, ref xMult);
                }
                AddIcon(offset, IconDisplayType.Small, 1.0f, ref xMult);
            }            
        }

        foreach (System.Collections.Generic.KeyValuePair<int, IconSlideFadeScaleEffect> data in m_effects)
        {
            // The same effect instances are reused for every step, so each must be detached from
            // the icon it drove last time before it is added to a new one.
            if (data.Value.Owner != null)
            {
                data.Value.Owner.RemoveEffect(data.Value);
            }
            
            data.Value.Reset(forwards, fast);
            
            // Effect keys are slots relative to the displayed current icon. Going forwards they
            // land on m_currentIconIndex + key; going backwards they shift down one stint so each
            // effect plays in reverse on the icon that will occupy its slot. For example,
            // backwards from 5, key 0 drives icon 3 from small back to large.
            int index = m_currentIconIndex + data.Key - (forwards ? 0 : 2);
            if (index < m_tricksImages.Count && index >= 0)
            {
                // Adding a null gui object will stop this effect getting reset until its been re-added to an icon
                if (m_tricksImages[index] != null)
                {
                    m_tricksImages[index].AddEffect(data.Value);

                    data.Value.Show(forwards);

                    ++m_effectsPlaying;
                }
            }
        }
        
        ResetIconColours();
    }
    
    private void ResetIconColours()
    {
        // Trick icons before the current trick show as done. The current trick and everything
        // after it return to the default background.
        for (int i = 1; i < m_currentTrickIndex && i < m_tricksImages.Count; i += 2)
        {
            IconBanner correctTrick = m_tricksImages[i] as IconBanner;
            
            correctTrick.ShowBackground(IconBanner.BackgroundType.Correct);
        }
        
        for (int i = m_currentTrickIndex; i < m_tricksImages.Count; i += 2)
        {
            IconBanner correctTrick = m_tricksImages[i] as IconBanner;
            
            correctTrick.ShowBackground(IconBanner.BackgroundType.Default);
        }
    }

    /// <summary>
    /// Handle moving icons on and off the tricks display.
    /// Only once all icons have completed their transitions, should the state be modified.
    /// </summary>
    private void OnEffectComplete(bool _increase)
    {
        // Allow for asynchronous removal of icons
        bool numEffectsReachedZero = (--m_effectsPlaying == 0);
        // Only the callback that brings the count to zero moves the displayed index one stint and
        // evicts the icon and separator that have slid out of view. Evicting earlier would remove
        // icons whose effects are still playing.
        if (numEffectsReachedZero)
        {
            m_currentIconIndex += _increase ? 2 : -2;

            if (_increase)
            {
                // Forwards, the icon two stints behind the new current one (and its separator) has
                // left the visible range. Index 1 is the first trick, and there is nothing to
                // evict before it.
                int iconToEvict = m_currentIconIndex - 4;
                if (iconToEvict > 0)
                {
                    m_trickIconsContainer.Remove(m_tricksImages[iconToEvict]);
                    if (m_tricksImages[iconToEvict + 1] != null)
                    {
                        m_trickIconsContainer.Remove(m_tricksImages[iconToEvict + 1]);
                    }
                }
            }
            else
            {
                // Backwards, the icon four stints ahead (and its separator) has slid past the last
                // upcoming slot. It is the mirror of the icon PlayIconEffects adds when moving
                // forwards.
                int iconToEvict = m_currentIconIndex + 2 * (c_maxUpcomingTricksToDisplay + 1);
                if (iconToEvict < m_tricksImages.Count)
                {
                    m_trickIconsContainer.Remove(m_tricksImages[iconToEvict]);
                    if (m_tricksImages[iconToEvict - 1] != null)
                    {
                        m_trickIconsContainer.Remove(m_tricksImages[iconToEvict - 1]);
                    }
                }
            }
        }
    }
    
    protected GUIEngine.GUIImage GetImage(string _trickName)
    {
        return new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_Trick_" + _trickName));
    }
    
    private void AddIcon(int _index, IconDisplayType _type, float _alpha, ref float io_xMult)
    {
        m_tricksImages[_index].Alpha = _alpha;
        UnityEngine.Vector2 offsetMult = new UnityEngine.Vector2(io_xMult, 0.0f);
        
        switch (_type)
        {
            case IconDisplayType.Small:
                m_tricksImages[_index].Scale = new UnityEngine.Vector2(1.0f, 1.0f);
                io_xMult += 1.0f;
                break;
            case IconDisplayType.Large:
                m_tricksImages[_index].Scale = new UnityEngine.Vector2(c_largeIconSizeMult, c_largeIconSizeMult);
                
                // The large icon is shifted right and down by a quarter of its scale, the same
                // diagonalOffset EffectsSetup uses for the large position.
                offsetMult.x += c_largeIconSizeMult / 4.0f;
                offsetMult.y -= c_largeIconSizeMult / 4.0f;
                
                // Small icons take 1 unit of icon height and the large one takes
                // c_largeIconSizeMult units. Separators take none and sit
                // c_separatorSeparationMult into the gap that follows.
                io_xMult += c_largeIconSizeMult;
                
                break;

            case IconDisplayType.Separator:
                offsetMult.x += c_separatorSeparationMult;
                break;
        }
        
        if (_type != IconDisplayType.Separator)
        {
            IconBanner.BackgroundType backgroundType;
            
            // Icons behind the displayed one show as done. If the displayed index is more than one
            // stint past the trick index, the sequence has stepped back after a failure, so they
            // show as failed.
            if (_index < m_currentIconIndex)
            {
                if (m_currentIconIndex - m_currentTrickIndex > 2)
                {
                    backgroundType = IconBanner.BackgroundType.Incorrect;
                }
                else
                {
                    backgroundType = IconBanner.BackgroundType.Correct;
                }
            }
            else
            {
                backgroundType = IconBanner.BackgroundType.Default;
            }
            
            IconBanner icon = m_tricksImages[_index] as IconBanner;
            icon.SetBackground(backgroundType);
        }
        
        m_trickIconsContainer.Add(m_tricksImages[_index], UnityEngine.Screen.height * c_offsetScreenProp);
        
        m_tricksImages[_index].Translation = UnityEngine.Screen.height * c_smallIconScreenHeightProp * offsetMult;
    }
    
    //////////////////////////////////////////////////////////////////////////
    // NEW INTERFACE FUNCTIONS
    
    /// <summary>
    /// Called each time there is a change in the time remaining, so your gui element can perform certain actions based upon it.
    /// </summary>
    public void OnTimeChanged(float _newTimeLeft)
    {
        if (m_timeRow != null)
        {
            m_timeRow.FormatValue(_newTimeLeft);
        }
    }
    
    /// <summary>
    /// Called to update the failure text
    /// </summary>
    public void UpdateFailureReason(string _text)
    {
        if (m_displayFailureReason)
        {
            ClearBanner(ref m_failureBanner, 0.0f);
            
            if (_text != null)
            {
                m_failureBanner = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.Small, _text));
                
                m_failureBanner.Colour = GUIEngine.GUIColour.White;
                
                FrontEnd.GUI.Add(m_failureBanner, GUIEngine.GUILocation.Top);
            }
        }
    }
    
    /// <summary>
    /// Called to override the GUI display of tricks.
    /// </summary>
    public void UpdateStatusText(string _text)
    {
        // Setting text hides the trick name. Passing null restores the stored trick name, if any.
        m_statusText = _text;
        ClearBanner(ref m_trickNameBanner, 0.0f);
        
        if (m_statusText != null)
        {
            m_trickNameBanner = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, _text + "\n"));
            m_trickNameBanner.Colour = GUIEngine.GUIColour.Yellow;

            FrontEnd.GUI.Add(m_trickNameBanner, GUIEngine.GUILocation.Bottom);
        }
        else if (m_trickName != null)
        {
            m_trickNameBanner = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, FrontEnd.GUI.Local("GUI_" + m_trickName.ToString()) + "\n"));
            m_trickNameBanner.Colour = GUIEngine.GUIColour.Yellow;

            FrontEnd.GUI.Add(m_trickNameBanner, GUIEngine.GUILocation.Bottom);
        }
    }

    /// <summary>
    /// Called when the player's score changes.
    /// </summary>
    public void UpdateScore(int _score)
    {
        if (m_scoreRow != null)
        {
            m_scoreRow.FormatValue(_score);
        }
    }

    public void FadeAndDestroy(float _fadeTime)
    {
        ClearBanner(ref m_trickIconsContainer, _fadeTime);
        ClearBanner(ref m_trickNameBanner, _fadeTime);
        ClearBanner(ref m_failureBanner, _fadeTime);
        
        if (m_scoringGUI != null)
        {
            m_scoringGUI.FadeAndDestroy(_fadeTime);
            m_scoringGUI = null;
        }
        m_scoreRow = null;
        m_timeRow = null;
    }
    
    protected void ClearBanner(ref GUIEngine.GUIBanner _banner, float _fadeTime)
    {
        if (_banner != null)
        {
            // The banner is not removed here. It gets LifeTime and FadeOut of _fadeTime and the
            // reference is dropped, so later calls build a fresh banner.
            _banner.LifeTime = _fadeTime;
            _banner.FadeOut = _fadeTime;
            _banner = null;
        }
    }
}
