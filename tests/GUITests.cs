/*
 * Checks the GUI engine's layout arithmetic directly in this process, and checks the screen
 * stack's response to the back key through a full run of the game.
 */
using System.IO;
using GUIEngine;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GUITests
    {
        [Fact]
        public void ALayoutPlacesObjectsInItsCellsInsideTheBorders()
        {
            // The box is 300x200 with borders of 10 across and 20 down, which leaves an inner area
            // 280 wide and 160 tall that starts at (10,20).
            GUIContainer box = new GUIContainer();
            box.ASize = new Vector2(300, 200);
            box.Layout.ABorder = new Vector2(10, 20);
            GUIImage topLeft = Image(40, 30), centre = Image(40, 30), bottomRight = Image(40, 30), offset = Image(40, 30);
            box.Layout.Add(topLeft, GUILocation.TopLeft);
            box.Layout.Add(centre, GUILocation.Centre);
            box.Layout.Add(bottomRight, GUILocation.BottomRight);
            box.Layout.Add(offset, GUILocation.Top, new Vector2(5, 7));

            // The renderer's 960x640 rectangle is the screen, and the positions are read from
            // DrawRect only after this draw.
            box.Draw(new GUIRenderContext(new GUIRenderer(new GUIRectangle(0, 0, 960, 640))));

            AssertAt(topLeft, 10, 20);
            // Centre: x = 10 + (280 - 40) / 2 = 130 and y = 20 + (160 - 30) / 2 = 85.
            AssertAt(centre, 130, 85);
            // Bottom right: x = 10 + 280 - 40 = 250 and y = 20 + 160 - 30 = 150.
            AssertAt(bottomRight, 250, 150);
            // The offset adds to the Top cell's place: the centred x of 130 + 5 gives 135, and the
            // top edge of 20 + 7 gives 27.
            AssertAt(offset, 135, 27);
        }

        [Fact]
        public void TheBackKeyAndTheScreenStack()
        {
            // An empty save folder makes this a first start, so the location prompt comes before
            // the main menu.
            string output = Start.Play(Start.SaveFolder(), 520, new[] {
                "200 tap \"GUI_icon_tick\"",    // location services: yes
                "260 tap \"Options\"", "320 show", // pushed
                "330 key Escape", "390 show",  // back to the main menu
                "400 tap \"Exit game\"", "460 show", // a popup over the main menu
                "470 key Escape", "520 show",  // the popup goes
            });

            Assert.Contains("== frame 320: level MainMenu, screen \"Options\"", output);
            Assert.Contains("== frame 390: level MainMenu, screen \"Main Menu\"", output);
            string popup = Start.Screen(output, 460);
            Assert.StartsWith("== frame 460: level MainMenu, screen \"Popup\"", popup);
            Assert.Contains("text \"Play game\"", popup);
            Assert.Contains("== frame 520: level MainMenu, screen \"Main Menu\"", output);
            // Escape closes the exit popup without confirming it, so the log never reports a quit.
            Assert.DoesNotContain("quit", output);
        }

        static GUIImage Image(int w, int h)
        {
            GUIImage image = new GUIImage(new Texture2D(w, h));
            return image;
        }

        static void AssertAt(GUIObject o, float x, float y)
        {
            // Compares to one decimal place, since the positions are floats.
            Assert.Equal(x, o.DrawRect.X, 1);
            Assert.Equal(y, o.DrawRect.Y, 1);
        }
    }
}
