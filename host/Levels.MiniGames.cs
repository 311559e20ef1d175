// The level table, continued: the mini-games and the test levels.
namespace Host
{
    public static partial class Levels
    {
        static void ThrowingGame()
        {
            Common();
        }

        static void TricksGame()
        {
            Common();
        }

        static void SkippingGame()
        {
            Common();
        }

        static void PhotoCat()
        {
            Common();
        }

        static void AnimationTest()
        {
            Common();
        }

        static void ItemCarryingTest()
        {
            Common();
        }
    }
}
