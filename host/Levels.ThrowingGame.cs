// The level table, continued: the ThrowingGame level.
namespace Host
{
    public static partial class Levels
    {
        static void ThrowingGame()
        {
            Common();
        }
    }
}
