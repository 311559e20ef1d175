// The level table, continued: the SkippingGame level.
namespace Host
{
    public static partial class Levels
    {
        static void SkippingGame()
        {
            Common();
        }
    }
}
