/*
 * Plays the game in a separate process from an adopted-cat save to check buying a ball in the
 * shop, refusing a ball the player cannot afford, paging the inventory with a slow swipe, and
 * naming a cat with a character the font lacks. The results come from the screen dumps at the show
 * frames and from the gamestate.sav that each run leaves in its folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Cat selection and naming, and the screens reached from Home.
    public class HomeScreensTests
    {
        /// <summary>
        /// Copies the adopted-cat save and overwrites its m_money element, so each test sets its
        /// own balance.
        /// </summary>
        static string SaveWithMoney(uint money)
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, root => root.Element("m_money").Value = money.ToString());
            return save;
        }

        /// <summary>
        /// From Home these taps open the inventory, then its Shop tab, then the Balls page, then
        /// the Cricket jade ball.
        /// </summary>
        static readonly string[] ToTheShopsBalls = { "340 tap \"GUI_InventoryIcon\"", "410 tap \"Shop\"", "480 tap \"Balls\"", "550 tap \"Cricket jade\"" };

        [Fact]
        public void BuyingABallTakesItsPriceAndPutsItInTheInventory()
        {
            string save = SaveWithMoney(500);
            string output = Start.Play(save, 692, Start.ToHome.Concat(ToTheShopsBalls).Concat(new[] { "610 show", "620 tap \"Buy\"", "680 show", "690 pause" }).ToArray(), "--no-camera");
            Assert.Contains("text \"Buy\"", Start.Screen(output, 610));
            string shop = Start.Screen(output, 680);
            Assert.Contains("screen \"Shop\"", shop);
            // 500 - 470 = 30 is the ball's price, and the new balance shows on the shop page.
            Assert.Contains("text \"470\"", shop);
            string saved = File.ReadAllText(Path.Combine(save, "gamestate.sav"));
            Assert.Contains("<m_money>470</m_money>", saved);
            // The purchase is saved twice over: as the reduced money and as an entry in the
            // unlocked items.
            Assert.Contains("<UnlockableItemID>SmallBall_CricketJade</UnlockableItemID>", saved);
        }

        [Fact]
        public void ABallDearerThanTheMoneyIsRefused()
        {
            string output = Start.Play(SaveWithMoney(10), 620, Start.ToHome.Concat(ToTheShopsBalls).Concat(new[] { "610 show" }).ToArray(), "--no-camera");
            string popup = Start.Screen(output, 610);
            Assert.Contains("screen \"Popup\"", popup);
            // With only 10 coins the ball opens a popup in place of the Buy page, and the popup
            // shows the balance of 10.
            Assert.DoesNotContain("text \"Buy\"", popup);
            Assert.Contains("text \"10\"", popup);
        }

        [Fact]
        public void TheInventorysPagesFollowASlowSwipe()
        {
            // 600 pixels over 40 frames: each frame's move is under the pages' drag threshold
            string output = Start.Play(Start.AdoptedCat(), 442, Start.ToHome.Concat(new[] { "340 tap \"GUI_InventoryIcon\"", "380 drag 800 400 200 400 40", "440 show" }).ToArray(), "--no-camera");
            string inventory = Start.Screen(output, 440);
            // The pages followed the drag, so the Food page shows and the Shop page no longer
            // does.
            Assert.Contains("text \"Food\"", inventory);
            Assert.DoesNotContain("text \"Shop\"", inventory);
        }

        [Fact]
        public void ANameWithACharacterTheFontLacksIsQueriedThenKeptWithAMark()
        {
            string save = Start.SaveFolder();
            // An empty save means a first start: the tick answers the location prompt, and the
            // typed name is "Neko" followed by U+732B, a character outside the font.
            string output = Start.Play(save, 610, new[] { "200 tap \"GUI_icon_tick\"", "260 tap \"Play game\"", "330 tap \"GUI_icon_pen\"",
                "400 tap \"GUI_Cheetah\"", "470 type Neko\u732b", "530 show", "540 tap \"GUI_Cross\"", "600 show", "605 pause" });
            string query = Start.Screen(output, 530);
            Assert.StartsWith("== frame 530: level MainMenu, screen \"Cat Naming\"", query);
            // The query shows the unshowable character replaced by '?'.
            Assert.Contains("text \"That name has characters we cannot show: Neko?\"", query);
            string grid = Start.Screen(output, 600);
            // Tapping the cross keeps the marked name: the selection grid shows it, and the save
            // stores it exactly as shown.
            Assert.Contains("screen \"Select Animal\"", grid);
            Assert.Contains("text \"Neko?\"", grid);
            Assert.Contains("<Name>Neko?</Name>", File.ReadAllText(Path.Combine(save, "gamestate.sav")));
        }
    }
}
