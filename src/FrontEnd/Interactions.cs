/*
 * Builds a centred menu of buttons to the inventory, shop and status screens (the status button is
 * of the inactive kind), plus a back button at the top left. Each menu button wobbles in from
 * alternating sides, with a staggered start.
 */
using System;
using System.Linq;
using UnityEngine;
using GUIEngine;
using Rendering;

namespace FrontEnd
{
	public class Interactions : FrontEndScreen
    {
        // Members
        GUIContainer Menu;
        GUIWobblySlideEffect[] effects;

        // Constructors
		public Interactions(string _name)
            : base(_name)
        {
        }

        // Methods
        public override void Init()
        {
            Menu = new GUIContainer();
            Menu.Add(new GUIButtonToShowScreen(GUI.InventoryScreen, GUI.Local("GUI_INVENTORY")));
            Menu.Add(new GUIButtonToShowScreen(GUI.ShopScreen, GUI.Local("GUI_SHOP")));
            Menu.Add(new GUIButtonToShowScreen_Inactive(GUI.StatusScreen, GUI.Local("GUI_PLAYER_STATUS")));
            // The grid is sized from the child count, so a button added above gets its own cell,
            // with ButtonSpacing of the screen height as vertical spacing.
            Menu.Layout = new GridLayout(Menu.Children.Count, 1, new Vector2(0f, GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing));
            Root.Layout.Add(Menu, GUILocation.Centre);

            // One effect per menu child, created after all the buttons have been added so the
            // count matches.
            effects = new GUIWobblySlideEffect[Menu.Children.Count];
            float[] starts = new float[] { -GUI.Bounds.Width, GUI.Bounds.Width };
            float[] ends = new float[] { 10f, -10f };
            // Even-indexed buttons start one screen width to the left and settle at +10; odd ones
            // start to the right and settle at -10. Each start is delayed by 0.06 s per index, so
            // the third button waits 0.12 s.
            for (int i = 0; i < Menu.Children.Count; ++i)
            {
                effects[i] = new GUIWobblySlideEffect(
                    new Vector2(starts[i & 1], 0f)
                    , new Vector2()
                    , new Vector2(ends[i & 1], 0f));
                Menu.Children[i].AddEffect(effects[i]);
                effects[i].SetDelays(i * 0.06f);
            }


            BackButton = new GUIButtonToUnshowScreen();
            Root.Layout.Add(BackButton, GUILocation.TopLeft);

            base.Init();
        }
    }
}
