/*
 * Splash screen showing the logo at the top, 45% of the screen wide. Any touch while it is fully
 * shown shows the main menu screen as root; when its outbound transition ends, the "MainMenu"
 * level is loaded. It unpauses the GUI on the way in and pauses it on the way out.
 */
using UnityEngine;
using GUIEngine;
using MediaUtils;
using Rendering;


namespace FrontEnd
{
	public class Intro : FrontEndScreen
    {

        // Constructors
		public Intro(string _name)
            : base(_name)
        {
        }

        // Methods
        public override void Init()
        {
            GUIImage image = new GUIImage(ResTexture2D.Get("DraravioLogo"));
            image.AWidth = GUI.Bounds.Width * 0.45f;
            Root.Layout.Add(image, GUILocation.Top, new Vector2(0f, GUI.Bounds.Height * 0.03f));

            base.Init();
        }

        public override void OnInboundBegin()
        {
            GUI.Pause(false);
            base.OnInboundBegin();
        }

        public override void OnOutboundBegin()
        {
            GUI.Pause(true);
            base.OnOutboundBegin();
        }

        public override void OnOutboundEnd()
        {
            LevelLoader.LoadLevel("MainMenu");
            base.OnOutboundEnd();
        }


        public override void HandleInput(GUIInputContext _context)
        {
            // Touches count only once the screen is fully Shown, so taps during the inbound
            // animation do nothing.
            if ((State == GUIEffectState.Shown)
                && (_context.touchCollection.Count > 0)
                )
            {
                GotoMenu();
            }
        }

        public void GotoMenu()
        {
            GUI.ScreenManager.ShowScreenAsRoot(GUI.MainMenuScreen);
        }
    }
}
