// The level table, continued: the cat at home (MainInteraction; StartScreen, the same scene behind
// the intro) and the adoption.
namespace Host
{
    public static partial class Levels
    {
        static void MainInteraction()
        {
            Common();
        }

        static void StartScreen()
        {
            Common();
        }

        static void Adoption()
        {
            Common();
        }
    }
}
