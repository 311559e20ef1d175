using GUIEngine;
using UnityEngine;
using GameCodeShared;

namespace FrontEnd
{

    /// <summary>
    /// Manages the loading screen.
    /// </summary>
    public class Loading : FrontEndScreen
    {
        /// <summary>
        /// A function which this screen will call whilst loading.
        /// </summary>
        public delegate void UserAction();

        // Don't publish these, use Setup() and Go() instead
        public UserAction LoadingAction = null;
        public GUIScreen TargetScreen = null;    // The screen to set the GUI's current screen to after loading
        public bool AsRoot = false;

        /// <summary>
        /// Three overlaid texts ending in one, two and three dots; exactly one is visible at a
        /// time.
        /// </summary>
        private GUIText[] textFrames = new GUIText[3];
        private GUIContainer message;

        // animation
        private int frame = 0;
        private Vector2 textPos;
        /// <summary>
        /// Counts Draw calls rather than Updates; showGo becomes true only when it reaches zero.
        /// </summary>
        private int showCountdown = 0;
        private bool showGo = false;
        internal bool animating = false;
        private float animateTime = 0;

        public Loading(string _name) : base(_name)
        {
            LoadingAction = null;
            TargetScreen = null;
        }

        /// <summary>
        /// Sets up the loading screen. This allows the screen to be displayed sometime after the call to Setup.
        /// </summary>
        /// <param name="_loadingAction">The function which should be called whilst loading.</param>
        /// <param name="_targetScreen">The name of the GUIScreen which should be displayed after loading.</param>
        /// <param name="_asRoot">Whether the loading screen should be the root of the display stack after the loading is done.</param>
        public void Setup(UserAction _loadingAction, string _targetScreen, bool _asRoot)
        {
            Setup(_loadingAction, ScreenManager.GetScreen(_targetScreen), _asRoot);
        }

        /// <summary>
        /// Sets up the loading screen. This allows the screen to be displayed sometime after the call to Setup.
        /// </summary>
        /// <param name="_loadingAction">The function which should be called whilst loading.</param>
        /// <param name="_targetScreen">The GUIScreen which should be displayed after loading.</param>
        /// <param name="_asRoot">Whether the loading screen should be the root of the display stack after the loading is done.</param>
        public void Setup(UserAction _loadingAction, GUIScreen _targetScreen, bool _asRoot)
        {
            LoadingAction = _loadingAction;
            TargetScreen = _targetScreen;
            AsRoot = _asRoot;

            // Resetting these keeps a reused screen from jumping to a new target on the previous
            // run's countdown or animation.
            showGo = false;

            animating = false;

            showCountdown = 0;
        }

        /// <summary>
        /// Goes directly to the loading screen. Just a shortcut to avoid repetition.
        /// </summary>
        /// <param name="_loadingAction">The function which should be called whilst loading.</param>
        /// <param name="_targetScreen">The GUIScreen which should be displayed after loading.</param>
        /// <param name="_asRoot">Whether the loading screen should be the root of the display stack after the loading is done.</param>
        public void Go(UserAction _loadingAction, GUIScreen _targetScreen, bool _asRoot)
        {
            Setup(_loadingAction, _targetScreen, _asRoot);
            GUI.ScreenManager.ShowScreen(this);
        }

        /// <summary>
        /// Goes directly to the loading screen. Just a shortcut to avoid repetition.
        /// </summary>
        /// <param name="_loadingAction">The function which should be called whilst loading.</param>
        /// <param name="_targetScreen">The GUIScreen which should be displayed after loading.</param>
        /// <param name="_asRoot">Whether the loading screen should be the root of the display stack after the loading is done.</param>
        public void Go(UserAction _loadingAction, string _targetScreen, bool _asRoot)
        {
            Setup(_loadingAction, _targetScreen, _asRoot);
            GUI.ScreenManager.ShowScreen(this);
        }

        /// <summary>
        /// Starts the text animation.
        /// </summary>
        public void BeginAnimatedLoad()
        {
            // Starts only once fully shown; calling again while animating keeps the original
            // timestamp.
            if (State == GUIEffectState.Shown && !animating)
            {
                animating = true;
                animateTime = GUI.ElapsedTime;
            }
        }

        /// <summary>
        /// Stops the text animation.
        /// </summary>
        public void EndAnimatedLoad()
        {
            if (State == GUIEffectState.Shown)
                animating = false;
        }

        public override void Init()
        {
            textPos = new Vector2(10, 0);
            // Dots are stripped so each frame supplies its own; text without "..." passes through
            // unchanged.
            string text = GUI.Local("GUI_LOADING_TITLE").Replace("...", string.Empty);
            textFrames[0] = new GUIText(GUIFonts.Large, text + ".");
            textFrames[1] = new GUIText(GUIFonts.Large, text + "..");
            textFrames[2] = new GUIText(GUIFonts.Large, text + "...");

            message = new GUIContainer();
            message.TextPadding = Vector2.zero;
            // Sized to the widest frame plus 10px on each side, so width is the three-dot text
            // width plus 20.
            message.ASize = textFrames[2].Size + 2 * textPos;
            // All frames share one position; visibility alone picks which one shows.
            message.Add(textFrames[0], textPos);
            message.Add(textFrames[1], textPos);
            message.Add(textFrames[2], textPos);
            Root.Layout.Add(message, GUILocation.Bottom, new Vector2(0, -GUI.Bounds.Height * 0.1f));

            AnimateReset();

            base.Init();
        }

        private void AnimateReset()
        {
            textFrames[0].Visible = false;
            textFrames[1].Visible = false;
            textFrames[2].Visible = true;
            // Starts on the three-dot frame; the first Animate step moves to frame 0.
            frame = 2;
        }

        private void Animate()
        {
            // Every 0.5s the frame moves 2 → 0 → 1 → 2.
            if (GUI.ElapsedTime >= animateTime + 0.5f)
            {
                textFrames[frame].Visible = false;
                frame = (frame + 1) % 3;
                textFrames[frame].Visible = true;
                animateTime = GUI.ElapsedTime;
            }
        }

        public override void OnInboundBegin()
        {
            AnimateReset();
            base.OnInboundBegin();
        }

        public override void Update(GUIUpdateContext _context)
        {
            if (State == GUIEffectState.Shown)
            {
                // Handle things that aren't animation. This will happen during the first call to Update() each time the screen is displayed or re-displayed.
                if (LoadingAction != null)
                {
                    // TargetScreen must be non-null whenever LoadingAction is set, and it is
                    // cleared before the action runs.
                    TargetScreen.Clear();
                    LoadingAction();
                    // Cleared so the action runs only once per Setup.
                    LoadingAction = null;

                    // Give the screen a few frames to draw itself so that it's nice and visible.
                    showCountdown = 5;
                }
                else if (animating)
                {
                    // Animation takes priority, so the switch to the target waits until
                    // EndAnimatedLoad stops it.
                    Animate();
                }
                else if (TargetScreen != null && showGo)
                {
                    if (AsRoot)
                        GUI.ScreenManager.ShowScreenAsRoot(TargetScreen);
                    else
                        GUI.ScreenManager.ShowScreenNoPush(TargetScreen);
                    // Cleared so the screen switch happens only once.
                    TargetScreen = null;
                }
            }

            base.Update(_context);
        }

        public override void Draw(GUIRenderContext _context)
        {
            if (showCountdown > 0)
            {
                // Counting in Draw means the target is shown only after five frames have been
                // drawn; the next Shown Update then switches.
                showCountdown--;
                showGo = (showCountdown == 0);
            }
            base.Draw(_context);
        }
    }
}
