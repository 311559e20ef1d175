// The level table, continued: the TricksGame level. The cat stands at the origin facing the camera
// (whose AudioSource the tricks challenge plays its sounds on), with a clip for every animation the
// tricks (TricksGame/Tricks.xml) play; TricksGameScript on "Script" plays them. The room is replaced by
// the environment of the challenge (or the home one).
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static readonly string[] s_trickClips =
        {
            "Jump", "PlayDead", "RollOverLeft", "RollOverRight", "Sit_In", "Sit_Loop", "Sit_Out", "HighJump", "SpinOnBum",
            "Ballerina_In", "Ballerina_Loop", "Ballerina_Out", "Ballerina", "SpinningTop", "SpinJump", "RussianDance", "Backflip", "Peekaboo",
        };

        static void TricksGame()
        {
            Common();
            CameraOnTheCat();
            Backdrop();

            foreach (string clip in s_trickClips)
            {
                CatClip("Cat_Trick_" + clip, 1.5f);
            }
            Cat(Vector3.zero);
            Script(Obj("Script"), "TricksGameScript");
        }
    }
}
