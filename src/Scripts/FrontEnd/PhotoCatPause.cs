/*
 * A pause menu for the photo interaction: it offers taking a new picture, picking one from the
 * album, rotating, resetting the view, and putting the camera away. Init builds the buttons and
 * their slide-in effects once. OnInboundBegin then resets the choice flags and sets which buttons
 * are available on each showing. Button handlers only record a choice in these flags, and
 * OnOutboundEnd copies the flags onto PhotoCat once the screen has finished leaving. Rotation acts
 * at once on the shared photo image, and exiting goes through a confirmation popup before loading
 * another level.
 */
using GUIEngine;
using UnityEngine;
using GameCodeShared;

namespace FrontEnd
{
    public class PhotoCatPause : FrontEndScreen
    {
        public GUIContainer         Menu;
        /// <summary>
        /// One effect per menu child, built in Init and replayed in order on every inbound and
        /// outbound transition.
        /// </summary>
        private GUIWobblySlideEffect[]        effects;

        private GUIButton           takePictureButton;
        private GUIButton           selectPhotoButton;
        private GUIButton           rotatePictureButton;
        private GUIButton           resetViewButton;
        private GUIButton           exitInteractionButton;

        /// <summary>
        /// Cleared on each inbound begin, set by the button handlers, and handed to PhotoCat only
        /// in OnOutboundEnd, so a choice takes effect after the screen has left.
        /// </summary>
        private bool                m_takePicture;
        private bool                m_selectPhoto;
        private bool                m_outBoundRunning;
        private bool                m_resetPosition;

        public bool                 TakePicture            { get { return m_takePicture; } set { m_takePicture = value; } }
        public bool                 SelectPhoto            { get { return m_selectPhoto; } set { m_selectPhoto = value; } }
        public bool                 ResetPosition          { get { return m_resetPosition; } set { m_resetPosition = value; } }
        public bool                 OutBoundRunning        { get { return m_outBoundRunning; } set { m_outBoundRunning = value; } }
        
        public PhotoCatPause(string _name) : base(_name) {}

        public override void Init()
        {
            Menu = new GUIContainer();

            takePictureButton = new GUIMenuButtonToUnShowScreen(GUI.Local("GUI_TAKE_NEW_PICTURE"));
            takePictureButton.ButtonReleased += RetakePhotoButton_ButtonReleased;
            
            selectPhotoButton = new GUIMenuButtonToUnShowScreen(GUI.Local("GUI_SELECT_PHOTO_FROM_ALBUM"));
            selectPhotoButton.ButtonReleased += SelectPhotoButton_ButtonReleased;

            rotatePictureButton = new GUIMenuButtonToUnShowScreen( GUI.Local( "GUI_ROTATE_PICTURE" ) );
            rotatePictureButton.ButtonReleased += RotatePictureButton_ButtonReleased;

            resetViewButton = new GUIMenuButtonToUnShowScreen( GUI.Local( "GUI_RESET_VIEW" ) );
            resetViewButton.ButtonReleased += ResetView_ButtonReleased;

            exitInteractionButton = new StandardButton( GUI.Local( "GUI_PutAwayCamera" ) );
            exitInteractionButton.ButtonReleased += LevelChange_main;

            Menu.Add(takePictureButton);
            Menu.Add(selectPhotoButton);
            Menu.Add (rotatePictureButton);
            Menu.Add (resetViewButton);
            Menu.Add(exitInteractionButton);

            // A single column with one row per child, spaced vertically by a fraction of screen
            // height.
            Menu.Layout = new GridLayout(Menu.Children.Count, 1, new Vector2(0.0f, GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing));

            Root.Layout.Add(Menu, GUILocation.Centre);

            effects = new GUIWobblySlideEffect[Menu.Children.Count];

            // Even-indexed buttons slide in from the left and odd ones from the right, with the
            // wobble sign flipped to match. For example, index 3 uses an offset of +width and a
            // wobble of -10. With five buttons the delays are 0, 0.06, 0.12, 0.18 and 0.24
            // seconds, giving a staggered entrance.
            float[] xOffsets = new float[] { -GUI.Bounds.Width, GUI.Bounds.Width };
            float[] wobbles = new float[] { 10.0f, -10.0f };

            for (int i = 0; i < Menu.Children.Count; i++)
            {
                effects[i] = new GUIWobblySlideEffect(new Vector2(xOffsets[i % 2], 0), Vector2.zero, new Vector2(wobbles[i % 2], 0));
                Menu.Children[i].AddEffect(effects[i]);
                effects[i].SetDelays(i * 0.06f);
            }

            BackButton = new GUIButtonToUnshowScreen();
            Root.Layout.Add(BackButton, GUILocation.TopLeft);

            base.Init();
        }

        public override void OnInboundBegin ()
        {
            // Without a camera, the take-picture button is greyed out and ignores input.
            bool enable = DeviceSettings.CameraAvailable;
            takePictureButton.Interactive = enable;
            takePictureButton.Colour = enable ? GUIColour.White : GUIColour.Grey;
            // Reset on every showing so that a choice from an earlier visit is not passed to
            // PhotoCat again.
            TakePicture = false;
            SelectPhoto    = false;
            ResetPosition  = false;
            OutBoundRunning = false;

            // In a challenge, album selection is always off, and rotate and reset are offered only
            // once PhotoCat.HasTakenPhoto is true. Outside a challenge all three are active.
            if ( MiniGameSetup.Challenge != null )
            {
                selectPhotoButton.Deactivate();
                
                if ( !PhotoCat.HasTakenPhoto )
                {
                    resetViewButton.Deactivate();
                    rotatePictureButton.Deactivate();
                }
                else
                {
                    resetViewButton.Activate();
                    rotatePictureButton.Activate();
                }
                
            }
            else
            {
                selectPhotoButton.Activate();
                resetViewButton.Activate();
                rotatePictureButton.Activate();
            }

            for ( int i = 0; i < effects.Length; ++i )
            {
                effects [ i ].Reshow( );
            }        

            base.OnInboundBegin();
        }

        public override void OnInboundEnd()
        {
            base.OnInboundEnd();
        }

        public override void OnOutboundBegin()
        {
            // Stays true for the whole outbound transition and is cleared in OnOutboundEnd.
            OutBoundRunning = true;

            for ( int i = 0; i < effects.Length; ++i )
            {
                effects [ i ].Hide( );
            }

            base.OnOutboundBegin();
        }

        public override void OnOutboundEnd()
        {          
            // Done at the end of the outbound transition rather than in the handlers, so PhotoCat
            // sees the choice only after the menu is gone.
            PhotoCat.TakePicture                = TakePicture;
            PhotoCat.SelectPhoto                = SelectPhoto;
            PhotoCat.ResetPosition              = ResetPosition;

            OutBoundRunning = false;
            base.OnOutboundEnd();
        }

        public void LevelChange_main(object _sender, GUIButton.ButtonEventArgs _args)
        {
            // The exit button does not leave directly; it asks for confirmation first.
            GUI.ShowPopup(BuildExitInteractionPopup());
        }

        public void RetakePhotoButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
        {
            TakePicture = true;
        }

        public void SelectPhotoButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
        {
            SelectPhoto = true;
        }

        public void RotatePictureButton_ButtonReleased( object _sender, GUIButton.ButtonEventArgs _args )
        {
            // Rotates the shared photo immediately instead of setting a flag, and does nothing
            // when no photo is loaded.
            if (MediaUtils.SystemInformation.PhotoImage != null)
            {
                MediaUtils.SystemInformation.PhotoImage.Rotate90DegreesClockwise();
            }
        }

        public void ResetView_ButtonReleased( object _sender, GUIButton.ButtonEventArgs _args )
        {
            ResetPosition = true;
        }

        public void OKButton_ButtonReleased( object _sender, GUIButton.ButtonEventArgs _args )
        {
            // Confirmed exit: loads the MainInteraction level behind the loading screen.
            GUI.LoadingScreen.Go( ( Loading.UserAction )delegate
            {
                LevelLoader.LoadLevel( "MainInteraction" );
            }, GUI.HomeScreen, true );
        }

        // Dialog Builders
        private GUIContainer BuildExitInteractionPopup()
        {
            GUIContainer container = new GUIContainer();

            GUIDialog dialog = new GUIDialog();
            // Dialog text wraps at 60% of the screen width.
            dialog.MaxTextWidth = GUI.Bounds.Width * 0.6f;
            dialog.Legend = new GUIText( GUIFonts.Medium, GUI.Local( "GUI_Exit_Confirmation_Unsaved_Data" ) );
            dialog.Legend.Colour = GUIColour.YellowGreen;

            StandardButton yesButton = new OKButton();
            yesButton.ButtonReleased += OKButton_ButtonReleased;

            StandardButton noButton = new CancelButton();
            // No unshows the current screen through the screen manager. It is also declared as the
            // popup's back button, so back input takes the same path.
            noButton.ButtonReleased += ( object _s, GUIButton.ButtonEventArgs _args ) => GUI.ScreenManager.UnshowScreen( );
            GUI.DeclarePopupBackButton( noButton );

            // Insets the contents by 7.5% of the width and 10% of the height, with the dialog at
            // the top, Yes at the bottom right and No at the bottom left.
            container.Layout.ABorder = new Vector2(GUI.Bounds.Width * 0.075f, GUI.Bounds.Height * 0.1f);
            container.Layout.Begin();
                container.Layout.Add( dialog, GUILocation.Top );
                container.Layout.Add( yesButton, GUILocation.BottomRight );
                container.Layout.Add( noButton, GUILocation.BottomLeft );
            container.Layout.End();

            container.Background = new GUIImageFramed( Rendering.ResTexture2D.Get( "GUI_dialog_blue" ), 12.0f, 16.0f );

            return container;
        }
    }
}
