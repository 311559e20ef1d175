namespace FrontEnd
{
    /// <summary>
    /// The mini-game front end screens base class.
    /// </summary>
    public class MiniGame : FrontEndScreen
    {
        #region Properties

        /// <summary>
        /// The challenges button, if visible, allows the player to access this item's challenges.
        /// </summary>
        private GUIBannerScreenButton ChallengesButton;
        #endregion

        public MiniGame(string _name) : base(_name)
        {
            this.AllowGUIAdd = true;
        }

        #region Initialisation

        public override void Init()
        {
            // Challenges button
            this.ChallengesButton = new GUIBannerScreenButton(GUI.ChallengesScreen, new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_ChallengesIcon")));
            this.ChallengesButton.ReleasedSound = GUISounds.SelectChallenge;
            // the list is built as the screen shows: the filter must be set before the button shows it
            this.ChallengesButton.ButtonReleased -= this.ChallengesButton.ReleasedHandler;
            this.ChallengesButton.ButtonReleased += (o, a) => { GUI.ChallengesScreen.ItemSpecificChallenges = true; };
            this.ChallengesButton.ButtonReleased += this.ChallengesButton.ReleasedHandler;
            this.Root.Layout.Add(
                this.ChallengesButton,
                GUIEngine.GUILocation.TopRight,
                new UnityEngine.Vector2(
                    -GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 
                    0.0f));
            // Stays hidden until OnInboundBegin checks the current setup.
            this.ChallengesButton.Visible = this.ChallengesButton.Interactive = false;

            base.Init();
        }

        /// <summary>
        /// Clear the mini-game front end screen, returning it to its pre-initialised state.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            // With BackButton null, the next OnInboundBegin builds a new one.
            this.BackButton = null;
            this.ChallengesButton = null;
        }
        #endregion

        /// <summary>
        /// Unpauses on the way in. OnOutboundBegin pauses on the way out, so the two calls pair up.
        /// </summary>
        public override void OnInboundBegin()
        {
            // Not sure why this isn't done elsewhere in the UI, but...
            GUI.Pause(false);
            
            // Perform lazy-initialisation of the back button.
            if (this.BackButton == null)
            {
                this.BackButton = new GUIPauseScreenButton(GUI.MiniGamePauseScreen);
                this.Root.Layout.Add(
                    this.BackButton,
                    GUIEngine.GUILocation.TopLeft,
                    new UnityEngine.Vector2(
                        GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 
                        0.0f));
            }
            
            // The challenges button is only shown when the mini-game has no challenge.
            this.ChallengesButton.Visible = this.ChallengesButton.Interactive = GameCodeShared.MiniGameSetup.Challenge == null;

            base.OnInboundBegin();
        }

        public override void OnOutboundBegin()
        {
            GUI.Pause(true);
            base.OnOutboundBegin();
        }

        public override void OnInboundBeginAsRoot()
        {
            base.OnInboundBeginAsRoot();
        }

        public override void Update(GUIEngine.GUIUpdateContext _context)
        {
            // The pause screen link
            if (GUI.ShouldPauseDueToSystemMessage())
            {
                this.ScreenManager.ShowScreen(GUI.MiniGamePauseScreen);
            }

            base.Update(_context);
        }
    }
}
