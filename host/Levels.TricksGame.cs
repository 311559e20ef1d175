// The level table, continued: the TricksGame level.
namespace Host
{
    public static partial class Levels
    {
        static void TricksGame()
        {
            Common();
        }
    }
}
