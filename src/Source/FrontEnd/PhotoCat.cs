/*
 * Runs the photo screen as a frame-driven state machine: Init builds the overlay buttons, and each
 * Update turns queued one-shot flags into actions. Static flags are the link between this screen
 * and other code: pose and reset flags are set here for others to consume, while take-picture and
 * select-photo flags are set elsewhere and consumed here. When the image selector finishes, the
 * chosen image is processed over several frames and published to SystemInformation.PhotoImage.
 * Pressing save starts a sequence that flashes white, grabs the render target, shows the captured
 * photo, saves it, slides it away and, during a challenge, reports the result. Draw paints the
 * white flash over everything using the alpha that this sequence advances.
 */
using System;
using Rendering;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using GUIEngine;
using GameCodeShared;

namespace FrontEnd
{
    public class PhotoCat : FrontEndScreen
    {
        /// <summary>
        /// Public static request flags with matching properties below; being static, they outlive
        /// any one screen instance and are read and cleared by code outside this class.
        /// </summary>
        public static bool s_createPhotoGrabObject = false;
        public static bool s_destroyPhotoGrabObject = false;
        static bool s_resetPosition = false;
        static bool s_cycleAnimDown = false;
        static bool s_cycleAnimUp = false;
        static bool s_takePicture = false;
        static bool s_selectPhoto = false;
        static bool s_hasTakenPhoto = false;
        static bool s_buttonsActive = true;
        static bool s_forceMenuActive = false;

        /// <summary>
        /// True whenever the save sequence is past Idle, from the first flash frame until the
        /// slide-down finishes, not merely while the screen is shown.
        /// </summary>
        public static bool IsPhotoCatActive { get { return (s_saveSequenceType == PhotoSaveSequenceTypes.PSST_Idle) ? false : true; } }
        public static bool CreatePhotoGrabObject { get { return s_createPhotoGrabObject; } set { s_createPhotoGrabObject = value; } }
        public static bool DestroyPhotoGrabObject { get { return s_destroyPhotoGrabObject; } set { s_destroyPhotoGrabObject = value; } }
        /// <summary>
        /// Set when the flash reaches full white and cleared once the capture completes, so it is
        /// true only across the frames around the grab.
        /// </summary>
        public static bool ShowWaterMark { get; set; }
        public static bool ResetPosition { get { return s_resetPosition; } set { s_resetPosition = value; } }
        public static bool CycleAnimDown { get { return s_cycleAnimDown; } set { s_cycleAnimDown = value; } }
        public static bool CycleAnimUp { get { return s_cycleAnimUp; } set { s_cycleAnimUp = value; } }
        public static bool TakePicture { get { return s_takePicture; } set { s_takePicture = value; } }
        public static bool SelectPhoto { get { return s_selectPhoto; } set { s_selectPhoto = value; } }
        public static bool HasTakenPhoto { get { return s_hasTakenPhoto; } set { s_hasTakenPhoto = value; } }
        public static bool ButtonsActive { get { return s_buttonsActive; } set { s_buttonsActive = value; } }
        public static bool ForceMenuActive { get { return s_forceMenuActive; } set { s_forceMenuActive = value; } }

        public PhotoCat( string _name )
            : base( _name )
        { 
        }
        
        public override void Init( )
        { 
            // Full-size container holding every interactive control; the save sequence hides and
            // fades this one container rather than each button.
            m_buttonContainer = new GUIContainer();
            m_buttonContainer.RSize = new Vector2( 1.0f, 1.0f );
            Root.Layout.Add( m_buttonContainer, GUILocation.Centre );

            GUIContainer labelContainer = new GUIContainer();
            labelContainer.Layout.Begin();
              
            BackButton = new GUIPauseScreenButton( GUI.PhotoCatPauseScreen );
            labelContainer.Layout.Add( BackButton, GUILocation.CentreLeft );
            HelpButton = new GUIHelpScreenButton( GUI.GenericHelpScreen );
            labelContainer.Layout.Add( HelpButton, GUILocation.CentreRight );
            
            labelContainer.Layout.End();
            
            // Indents the back/help row from the left edge by the style's border fraction of the
            // GUI width.
            m_buttonContainer.Layout.Add( labelContainer, GUILocation.TopLeft, new Vector2( GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0.0f ) );

            GUIContainer poseIcons = new GUIContainer();
            poseIcons.Layout.Begin();
             
            CycleDownAnimButton = new PhotoButton( "Pose_Left" );
            CycleDownAnimButton.ButtonReleased += new GUIButton.ButtonEventHandler( CycleDownAnimButton_ButtonReleased );
            poseIcons.Layout.Add( CycleDownAnimButton, GUILocation.CentreLeft );
            
            CycleUpAnimButton = new PhotoButton( "Pose_Right" );
            CycleUpAnimButton.ButtonReleased += new GUIButton.ButtonEventHandler( CycleUpAnimButton_ButtonReleased );
            poseIcons.Layout.Add( CycleUpAnimButton, GUILocation.CentreRight );
            
            poseIcons.Layout.End();

            m_buttonContainer.Layout.Add( poseIcons, GUILocation.BottomLeft );
            
            SavePhotoButton = new PhotoButton( "SaveToDisk" );
            SavePhotoButton.ButtonReleased += SavePhotoButton_ButtonReleased;
            m_buttonContainer.Layout.Add( SavePhotoButton, GUILocation.BottomRight );

            // The status banner shows GPS text at the bottom; the instruction banner shows centred
            // yellow text with a background, both driven by UpdateChallengeUI.
            m_challengeStatusBanner = new BannerHolder { m_location = GUILocation.Bottom, m_colour = GUIColour.White };
            m_challengeInstructionBanner = new BannerHolder { m_location = GUILocation.Centre, m_colour = GUIColour.Yellow, m_useBackground = true };
            
            SetButtonsActiveState( );
            
            // The static grab requests are cleared so a request left set by an earlier instance is
            // not acted on when this screen starts.
            s_createPhotoGrabObject = false;
            s_destroyPhotoGrabObject = false;

            // Base initialisation runs only after all child controls exist.
            base.Init( );
        }
        
        /// <summary>
        /// Recomputes ButtonsActive from scratch each call, so a blocking condition that clears
        /// re-enables the buttons on the next Update with no explicit reset.
        /// </summary>
        internal void SetButtonsActiveState()
        {
            bool helpOpen = GUI.GenericHelpScreen.State != GUIEngine.GUIEffectState.Hidden;
            bool helpCategoryOpen = GUI.GenericHelpDetailScreen.State != GUIEngine.GUIEffectState.Hidden;
            bool pauseOpen = GUI.PhotoCatPauseScreen.State != GUIEngine.GUIEffectState.Hidden;
            // Covers the pause screen while it is still animating out with a take, select or reset
            // action pending, before those requests reach this screen.
            bool changingScreens = GUI.PhotoCatPauseScreen.OutBoundRunning && ( GUI.PhotoCatPauseScreen.TakePicture || GUI.PhotoCatPauseScreen.SelectPhoto || GUI.PhotoCatPauseScreen.ResetPosition );
            // TaskComplete counts too, because the selector result is handled later in the same
            // Update that calls this method.
            bool pictureProcessing = MediaUtils.ImageSelector.Get.TaskComplete || MediaUtils.ImageSelector.Get.Visible; 
            // Any open overlay, pending selector work, running save sequence, live processing
            // dialog or unconsumed take/select request hides the buttons.
            bool buttonsShouldBeHidden = ( helpOpen || helpCategoryOpen || pauseOpen || changingScreens || pictureProcessing || ( s_saveSequenceType != PhotoSaveSequenceTypes.PSST_Idle ) || m_processingDialog != null || s_takePicture || s_selectPhoto );
            
            ButtonsActive = !buttonsShouldBeHidden;
        }
        
        /// <summary>
        /// The GPS position is recorded on every press while a challenge runs, even when a save is
        /// already underway, so FinishChallenge uses the position from the latest press.
        /// </summary>
        public void SavePhotoButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
        {
            if ( MiniGameSetup.Challenge != null )
            {
                m_photoCoords = GameController.Locator.CurrentPosition;
            }
            
            // A press during a running sequence does not restart it; the counter and flash alpha
            // are reset only from Idle.
            if ( s_saveSequenceType == PhotoSaveSequenceTypes.PSST_Idle )
            {
                InitiateSaveSequence();
            }
        }
        
        /// <summary>
        /// Pose changes are ignored while saving, so the captured pose cannot change mid-capture;
        /// the flag is left for other code to consume.
        /// </summary>
        public void CycleDownAnimButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
        {
            if ( s_saveSequenceType != PhotoSaveSequenceTypes.PSST_Idle )
            {
                return;
            }
        
            CycleAnimDown = true;
        }
        
        public void CycleUpAnimButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
        {
            if ( s_saveSequenceType != PhotoSaveSequenceTypes.PSST_Idle )
            {
                return;
            }
        
            CycleAnimUp = true;
        }
        
        public override void Update(GUIEngine.GUIUpdateContext _context)
        {
            // A forced menu request simulates releasing the pause-screen back button and skips
            // every other step for that frame, but still lets the base screen update.
            if ( s_forceMenuActive == true )
            {
                s_forceMenuActive = false;
                BackButton.FakeReleased();
                
                base.Update(_context);
                return;
            }
        
            // Evaluated before the take/select flags are cleared below, so a request arriving this
            // frame still hides the buttons.
            SetButtonsActiveState();
            
            if ( s_takePicture == true )
            {
                if ( MediaUtils.ImageSelector.Get.Visible == false )
                {
                    MediaUtils.ImageSelector.Get.Type = MediaUtils.ImageSelectionType.IST_Camera;
                    MediaUtils.ImageSelector.Get.Show();
                }
                
                // The request is cleared even when the selector is already visible, so a request
                // made while it is open is dropped, not queued.
                s_takePicture = false;
            }
            
            if ( s_selectPhoto == true )
            {
                if ( MediaUtils.ImageSelector.Get.Visible == false )
                {
                    MediaUtils.ImageSelector.Get.Type = MediaUtils.ImageSelectionType.IST_PhotoAlbum;
                    MediaUtils.ImageSelector.Get.Show();
                }
                
                s_selectPhoto = false;
            }
            
            // A finished selector task is handled once: both branches Reset the selector, which is
            // why TaskComplete is not seen again next frame.
            if ( MediaUtils.ImageSelector.Get.TaskComplete )
            {
                if ( MediaUtils.ImageSelector.Get.DataValid )
                {
                    m_processingImage = MediaUtils.ImageSelector.Get.Image;
                    
                    // The dialog doubles as a guard, so processing is initiated only once while a
                    // dialog is showing.
                    if ( m_processingDialog == null )
                    {
                        GUIText processingLabel = new GUIText( GUIFonts.Large, GUI.Local( "GUI_Processing_Picture" ) );
                        processingLabel.AutoSize = true;
                        processingLabel.Colour = GUIColour.Yellow;
                        m_processingDialog = new GUIContainer( new GUIImageFramed( GUI.ButtonBackgroundHighlight ), processingLabel );
                        Root.Layout.Add( m_processingDialog, GUILocation.Centre );

                        // The instruction banner is given null text while the processing dialog is
                        // shown.
                        m_challengeInstructionBanner.UpdateInLayout(Root.Layout, null);

                        m_processingImage.InitiatePictureProcessing();
                    }
                    
                    // Only a camera capture counts as a taken photo; an album pick does not unlock
                    // the challenge save button. This is read before Reset.
                    if ( MediaUtils.ImageSelector.Get.Type == MediaUtils.ImageSelectionType.IST_Camera )
                    {
                        HasTakenPhoto = true;
                    }
                    
                    MediaUtils.ImageSelector.Get.Reset();
                }
                else
                {
                    MediaUtils.ImageSelector.Get.Reset();
                    MediaUtils.ImageSelector.Get.ResetUnityPlugins();
                }

                // Callbacks fire on both valid and invalid results. They must not register or
                // deregister during this loop, since modifying a List while enumerating it throws.
                foreach (var callback in s_imageSelectedCallbacks)
                {
                    callback();
                }
            }
            
            if ( m_processingImage != null )
            {
                // ProcessPicture is called once per Update until it returns true; then the image
                // is published, and removing the dialog lets SetButtonsActiveState re-enable the
                // buttons next frame.
                if ( m_processingImage.ProcessPicture() )
                {
                    MediaUtils.SystemInformation.PhotoImage = m_processingImage;
                    m_processingImage = null;

                    Root.Remove( m_processingDialog );
                    m_processingDialog = null;
                }
            }
            
            // Runs after image handling so a frame's flash alpha and state are ready before Draw.
            ProcessSaveSequence();
            if (GameCodeShared.MiniGameSetup.Challenge != null)
            {
                UpdateChallengeUI();
            }

            base.Update( _context );
        }

        public override void OnInboundBegin()
        {
            // Unpauses the GUI on entry; OnOutboundBegin pauses it again when the screen starts
            // leaving.
            GUI.Pause(false);

            //setup help
            m_photoCatHelp = new GenericHelpData( "GUI_PHOTO_HELP_HEADING" );
            {
                bool cameraValid = true;
                m_photoCatHelp.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_PHOTO_HELP1_TITLE", "GUI_PHOTO_HELP1", "GUI_photocat_challenge", "GUI_Photo_Help_About"));
                m_photoCatHelp.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_PHOTO_HELP2_TITLE", cameraValid ? "GUI_PHOTO_HELP2" : "GUI_PHOTO_HELP1_NOCAMERA", "GUI_photocat_challenge", "GUI_Photo_Help_Rotate"));
                m_photoCatHelp.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_PHOTO_HELP3_TITLE", "GUI_PHOTO_HELP3", "GUI_photocat_challenge", "GUI_Photo_Help_Move"));
                m_photoCatHelp.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_PHOTO_HELP4_TITLE", "GUI_PHOTO_HELP4", "GUI_photocat_challenge", "GUI_Photo_Help_Zoom"));
                m_photoCatHelp.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_PHOTO_HELP5_TITLE", "GUI_PHOTO_HELP5", "GUI_photocat_challenge", "GUI_Photo_Help_Pose"));
                m_photoCatHelp.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_PHOTO_HELP6_TITLE", "GUI_PHOTO_HELP6", "GUI_photocat_challenge", "GUI_Photo_Help_Photo"));
            }
            
            // The help data is rebuilt on every entry and installed globally, so the shared help
            // screen shows photo topics while this screen is active.
            GenericHelp.HelpData = m_photoCatHelp;
            
            base.OnInboundBegin();
        }
        
        public override void OnOutboundBegin()
        {
            GUI.Pause(true);

            base.OnOutboundBegin();
        }
        
        public override void OnOutboundEnd()
        {
            m_photoCatHelp = null;
            
            base.OnOutboundEnd();
        }
        
        // SAVING AND PHOTO BUISNESS
        
        enum PhotoSaveSequenceTypes 
        { 
            /// <summary>
            /// Idle must stay zero-valued; every other state means a save is in progress and blocks
            /// the buttons.
            /// </summary>
            PSST_Idle = 0,
            PSST_FlashingToWhite,
            PSST_WaitingForBackBufferCapture,
            PSST_FadingOutWhite,
            PSST_SlideDown
        }
        
        /// <summary>
        /// Frames elapsed in the current save state; each transition resets it to zero so the
        /// per-state thresholds count from one.
        /// </summary>
        private int m_saveSequenceCounter = 0;
        /// <summary>
        /// Static so the static IsPhotoCatActive can read it, while the counter, texture and alpha
        /// belong to the instance.
        /// </summary>
        private static PhotoSaveSequenceTypes s_saveSequenceType = PhotoSaveSequenceTypes.PSST_Idle;
        /// <summary>
        /// Owned by the save sequence from the grab until the end of slide-down, when it is
        /// destroyed and cleared.
        /// </summary>
        private Texture2D m_saveSequenceTexture = null;
        private GUISlideInOutEffect m_saveTransition = null;
        /// <summary>
        /// Read by Draw each frame; zero means no white overlay is drawn.
        /// </summary>
        private float m_whiteFlashAlpha = 0.0f;
        Location.Position m_photoCoords;

        public delegate void ImageSelectedCallback();
        /// <summary>
        /// Duplicates are allowed: registering one delegate twice makes it fire twice, and each
        /// DeRegister removes one occurrence.
        /// </summary>
        private static List<ImageSelectedCallback> s_imageSelectedCallbacks = new List<ImageSelectedCallback>();

        public static void RegisterImageSelectedCallback(ImageSelectedCallback _cb)
        {
            s_imageSelectedCallbacks.Add(_cb);
        }

        public static void DeRegisterImageSelectedCallback(ImageSelectedCallback _cb)
        {
            s_imageSelectedCallbacks.Remove(_cb);
        }
        
        private void CreatePhotoContainer()
        {
            // Dividing by photoSize keeps the final photo width fixed: the container is 0.6992 /
            // 0.92 = 0.76 wide, and the dialog at 0.92 of that is 0.6992 again.
            float fullSize = 0.6992f;
            float photoSize = 0.92f;        // How much of the screen will the photo occupy
            float scaledFullSize = fullSize / photoSize;
            
            m_photoContainer = new GUIContainer();
            m_photoContainer.RSize = new Vector2( scaledFullSize, 0.95f );
            m_photoContainer.Background = new GUIImage( GUI.Renderer.WhiteTexture );
            m_photoContainer.Colour = GUIColour.LightGrey;
            Root.Layout.Add( m_photoContainer, GUILocation.Centre );

            GUIContainer dialog = new GUIContainer();
            dialog.RSize = new Vector2( photoSize, photoSize );
            m_photoContainer.Layout.Add( dialog, GUILocation.Centre );

            // Without a captured texture, a plain white texture tinted orange stands in for the
            // photo area.
            GUIImage photo = new GUIImage( (m_saveSequenceTexture != null) ? m_saveSequenceTexture : GUI.Renderer.WhiteTexture );
            // The photo takes the top 80% of the dialog and the status label the bottom 20%.
            photo.RSize = new Vector2( 1.0f, 0.8f );
            photo.Colour = ( m_saveSequenceTexture != null ) ? GUIColour.White : GUIColour.Orange;
            dialog.Layout.Add( photo, GUILocation.Top );
            
            GUIContainer statusContainer = new GUIContainer();
            statusContainer.RSize = new Vector2( 1.0f, 0.2f );
            dialog.Layout.Add( statusContainer, GUILocation.Bottom );

            GUIText processingLabel = new GUIText( GUIFonts.Large, GUI.Local( "GUI_Saving_To_Media_Library" ) );
            processingLabel.AutoSize = true;
            processingLabel.Colour = GUIColour.Yellow;
            statusContainer.Layout.Add( processingLabel, GUILocation.Bottom );
            
            m_photoContainer.Visible = true;
        }
        
        private void SlideOutPhotoContainer()
        {
            // The second argument is the button container's height, and that container spans the
            // whole root, so the offset is the full screen height.
            m_saveTransition = new GUISlideInOutEffect(0.0f, m_buttonContainer.Size.y);
            // Only the last duration is non-zero, giving a half-second slide.
            m_saveTransition.SetDurations(0.0f, 0.0f, 0.5f);
            m_photoContainer.AddEffect(m_saveTransition);
            m_saveTransition.Show();
        }
        
        private void DestroyPhotoContainer()
        {
            // Also drops the slide effect reference, since the effect was attached to the removed
            // container.
            Root.Remove(m_photoContainer);
            m_photoContainer = null;
            
            m_saveTransition = null;
        }
        
        private void InitiateSaveSequence()
        {
            // A fresh start: counter and flash alpha are zeroed, and the state change alone is
            // enough for ProcessSaveSequence to pick it up next Update.
            m_saveSequenceCounter = 0;
            s_saveSequenceType = PhotoSaveSequenceTypes.PSST_FlashingToWhite;
            m_whiteFlashAlpha = 0.0f;
        }
        
        /// <summary>
        /// Advances one step per Update call, so every threshold below counts frames, not seconds.
        /// </summary>
        private void ProcessSaveSequence()
        {
            switch ( s_saveSequenceType )
            {
                case PhotoSaveSequenceTypes.PSST_FlashingToWhite:
                {
                    m_saveSequenceCounter++;
                    // Alpha ramps by thirds: frame 1 gives 0.33, 2 gives 0.67, 3 gives 1.0, and
                    // frame 4 computes 1.33, which is clamped to 1.
                    m_whiteFlashAlpha = 1.0f * m_saveSequenceCounter / 3.0f;
                    if ( m_whiteFlashAlpha > 1.0f )
                    {
                        m_whiteFlashAlpha = 1.0f;
                    }

                    // The watermark and shutter sound start at full white; two frames later, on
                    // frame 5, the grab starts so the watermark is on screen when captured.
                    if (m_saveSequenceCounter == 3)
                    {
                        ShowWaterMark = true;
                        GUI.PlayOneShot(GUISounds.CameraOld);
                    }
                    else if (m_saveSequenceCounter == 5)
                    {
                        CreatePhotoGrabObject = true;
                        MediaUtils.RenderTargetProcessor.Get.StartRenderTargetGrab(false, -1, -1);
                        m_saveSequenceCounter = 0;
                        s_saveSequenceType = PhotoSaveSequenceTypes.PSST_WaitingForBackBufferCapture;
                    }
                }
                break;

                case PhotoSaveSequenceTypes.PSST_WaitingForBackBufferCapture:
                {
                    // Stays in this state for as many frames as the grab needs, with the white
                    // overlay held at full alpha.
                    if ( MediaUtils.RenderTargetProcessor.Get.RenderTargetGrabComplete )
                    {
                        DestroyPhotoGrabObject = true;
                        m_saveSequenceTexture = MediaUtils.RenderTargetProcessor.Get.GetRenderTargetGrabTexture( true );
                        
                        m_saveSequenceCounter = 0;
                        s_saveSequenceType = PhotoSaveSequenceTypes.PSST_FadingOutWhite;
                        
                        // The photo container is built only after the texture exists, so it shows
                        // the captured image, not the orange placeholder.
                        CreatePhotoContainer();
                        m_buttonContainer.Visible = false;
                        ShowWaterMark = false;
                    }
                }
                break;

                case PhotoSaveSequenceTypes.PSST_FadingOutWhite:
                {
                    m_saveSequenceCounter++;
                    // Fades over 15 frames: frame 1 gives 0.933, frame 10 gives 0.333, frame 15
                    // gives 0.
                    m_whiteFlashAlpha = 1.0f - 1.0f * m_saveSequenceCounter / 15.0f;

                    // The GUI is paused on frame 2 of the fade and unpaused on the first
                    // slide-down frame.
                    if (m_saveSequenceCounter == 2)
                    {
                        GUI.Pause(true);
                    }
                    else if ( m_saveSequenceCounter == 15 )
                    {
                        m_whiteFlashAlpha = 0.0f;
                        m_saveSequenceCounter = 0;
                        s_saveSequenceType = PhotoSaveSequenceTypes.PSST_SlideDown;
                    }
                }
                break;

                case PhotoSaveSequenceTypes.PSST_SlideDown:
                {
                    m_saveSequenceCounter++;
                    
                    // Frame 1 saves the texture, makes the hidden buttons visible at zero alpha
                    // and starts the photo slide.
                    if (m_saveSequenceCounter == 1)
                    {
                        MediaUtils.RenderTargetProcessor.Get.SavePicture( m_saveSequenceTexture );
                        
                        m_buttonContainer.Visible = true;
                        m_buttonContainer.Alpha = 0.0f;
                        GUI.Pause(false);
                        SlideOutPhotoContainer();
                    }
                    else
                    {
                        // Buttons fade in over frames 2 to 20; frame 10 gives 0.5 and frame 20
                        // gives full opacity, when cleanup runs.
                        m_buttonContainer.Alpha = 1.0f * m_saveSequenceCounter / 20.0f;
                        if ( m_saveSequenceCounter == 20 )
                        {
                            DestroyPhotoContainer();
                            MediaUtils.UnityTextureDestroyer.Destroy( m_saveSequenceTexture, 255 );
                            m_saveSequenceTexture = null;
                            
                            m_saveSequenceCounter = 0;
                            // The state returns to Idle before FinishChallenge runs, so the screen
                            // counts as idle again when the result is shown.
                            s_saveSequenceType = PhotoSaveSequenceTypes.PSST_Idle;

                            if (GameCodeShared.MiniGameSetup.Challenge != null)
                            {
                                FinishChallenge();
                            }
                        }
                    }
                }
                break;
            }
        }
        
        private void UpdateChallengeUI()
        {
            // The challenge save button is enabled only after a camera photo, with no image still
            // processing, and with a GPS fix that is Ready.
            bool canTakePhoto = HasTakenPhoto && m_processingImage == null;
            Location.SensorStatus gpsStatus = GameController.Locator.Status;
            
            if ( canTakePhoto && gpsStatus == Location.SensorStatus.Ready )
            {
                SavePhotoButton.Activate();
            }
            else
            {
                SavePhotoButton.Deactivate();
            }
            
            string gpsString = null;
            // While the captured photo is on screen, the status banner gets no text.
            if ( m_photoContainer != null )
            {
            }
            else if ( gpsStatus == Location.SensorStatus.Initializing )
            {
                gpsString = GUI.Local( "GUI_PhotoCat_GPS_Status_Init" );
            }
            else if ( ( gpsStatus == Location.SensorStatus.NoData ) || ( gpsStatus == Location.SensorStatus.Disabled ) )
            {
                gpsString = GUI.Local( "GUI_PhotoCat_GPS_Status_Init_Fail" );
            }
            else if ( ( MiniGameSetup.Challenge.ID != ChallengeID.PhotoCat_Home ) )
            {
                var distance = Location.Locator.CalcDistanceInMetersBetweenTwoPositions( GameState.HomeCoords, GameController.Locator.CurrentPosition);
                var score = ChallengeReward.ConvertScore( (uint) distance, MiniGameSetup.Challenge.GoldReward.ScoreType );
                gpsString = GUI.Local( "GUI_PhotoCat_GPS_Status_Dist_Home" ) + score;
            }
            m_challengeStatusBanner.UpdateInLayout( Root.Layout, gpsString );
            
            string instructionBannerText = null;
            // The instruction text is shown only until a camera photo has been taken.
            if ( HasTakenPhoto )
            {
            }
            else
            {
                instructionBannerText = GUI.Local( "GUI_PhotoCat_GPS_Instruction" );
            }
            m_challengeInstructionBanner.UpdateInLayout( Root.Layout, instructionBannerText );
        }
        
        private void FinishChallenge()
        {
            // The home challenge stores the photo position as the new home and reports the gold
            // threshold itself as the score.
            if ( MiniGameSetup.Challenge.ID == ChallengeID.PhotoCat_Home )
            {
                GameState.HomeCoords = m_photoCoords;
                GUI.ShowChallengeResult( ChallengeID.PhotoCat_Home, MiniGameSetup.Challenge.GoldReward.PointsNeeded );
            }
            else
            {
                double distance = Location.Locator.CalcDistanceInMetersBetweenTwoPositions(GameState.HomeCoords, m_photoCoords);
                // Other challenges report metres from home to the photo position, truncated by the
                // cast, e.g. 123.9 m becomes 123.
                GUI.ShowChallengeResult( MiniGameSetup.Challenge.ID, ( uint ) distance );
            }
        }
        
        public override void Draw(GUIEngine.GUIRenderContext _context)
        {
            // The flash quad is drawn after the base GUI, on the overlay layer, so white covers
            // the whole screen.
            base.Draw(_context);
            
            if ( m_whiteFlashAlpha > 0.0f )
            {
                GUI.Renderer.DrawScreenQuad(GUIColour.White * m_whiteFlashAlpha, GUILayer.OverlayImage);
            }
        }

        /// <summary>
        /// Banner-style button with a normal and a highlighted background and a centred icon looked
        /// up by short name.
        /// </summary>
        public class PhotoButton : StandardButton
        {
            public PhotoButton( string _iconName ) : base( DefaultSize, new GUIImage( ResTexture2D.Get( "GUI_ButtonBannerBackground" ) ), new GUIImage( ResTexture2D.Get( "GUI_ButtonBannerBackgroundHighlight" ) ), IconImage( _iconName ) )
            { }

            public string Icon
            {
                // Replaces any existing icon and sizes the new one to half the button's height,
                // centred.
                set
                {
                    // Insert this icon into the layout in place of the old one.
                    if ( IconImg != null )
                    {
                        Remove( IconImg );
                    }
                    IconImg = IconImage( value );
                    IconImg.AHeight = ASize.y * 0.5f;
                    Layout.Add( IconImg, GUILocation.Centre );
                }
            }

            public static GUIImage IconImage( string _name )
            {
                Texture2D tex;
                // A missing texture lookup that throws falls back to the GUI_Empty texture, so a
                // bad icon name yields a blank icon instead of an exception.
                try
                {
                    tex = ResTexture2D.Get("GUI_" + _name);
                }
                catch
                {
                    tex = ResTexture2D.Get("GUI_Empty");
                }
                return new GUIImage(tex);
            }
        }

        PhotoButton CycleDownAnimButton = null;
        PhotoButton CycleUpAnimButton = null;
        PhotoButton SavePhotoButton = null;
        /// <summary>
        /// Non-null only while a selected image is being processed; SetButtonsActiveState treats
        /// its presence as a reason to hide the buttons.
        /// </summary>
        GUIContainer m_processingDialog = null;
        MediaUtils.MediaImage m_processingImage = null;
        GUIContainer m_buttonContainer;
        /// <summary>
        /// Non-null from capture until the end of slide-down; UpdateChallengeUI checks it to blank
        /// the status banner.
        /// </summary>
        GUIContainer m_photoContainer = null;
        BannerHolder m_challengeStatusBanner = null;
        BannerHolder m_challengeInstructionBanner = null;

        StandardButton HelpButton = null;
        /// <summary>
        /// Built in OnInboundBegin and released in OnOutboundEnd.
        /// </summary>
        GenericHelpData m_photoCatHelp = null;
    }
}
