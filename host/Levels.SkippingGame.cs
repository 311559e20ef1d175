// The level table, continued: the SkippingGame level. The cat (tagged "TheCat", which the rope
// renderers look for) stands at the origin facing the camera; the rope and its shadow with the post
// it is tied to are drawn by the renderers, the driver turns the rope and sets its material to the
// rope played with. The room is replaced by the environment of the challenge (or the home one).
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static void SkippingGame()
        {
            Common();
            CameraOnTheCat();
            Backdrop();

            foreach (string state in System.Enum.GetNames(typeof(SkippingGame.CatState)))
            {
                CatClip("Cat_Skipping_" + state, 0.5f);
            }
            Cat(Vector3.zero).tag = "TheCat";

            Script(Obj("Rope"), "RopeRenderer");
            Script(Obj("RopeShadow"), "RopeShadowRenderer", "RopeMaterialName", "Shadow", "PostShadowMaterialName", "Shadow", "PostMaterialName", "Post", "PostHeight", 30f);
            Script(Obj("Script"), "SkippingGame.SkippingGameScript");
        }
    }
}
