// The level table, continued: the PhotoCat level.
namespace Host
{
    public static partial class Levels
    {
        static void PhotoCat()
        {
            Common();
        }
    }
}
