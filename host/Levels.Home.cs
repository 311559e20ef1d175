// The level table, continued: the cat at home (MainInteraction; StartScreen, the same scene behind
// the intro), the adoption and the environments loaded into them.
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

        // An environment, loaded additively into a scene that has the cat.
        static void Environment(string _name)
        {
        }
    }
}
