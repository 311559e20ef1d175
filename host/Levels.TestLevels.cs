// The level table, continued: the test levels (AnimationTest, ItemCarryingTest).
namespace Host
{
    public static partial class Levels
    {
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
