// The level table, continued: the PhotoCat level. PhotoCatScript on "Script" (PhotoGrab is added there
// while a photo is taken) moves the cat and the camera 4000 along -z, out of the scene's way, and orbits
// the camera about the cat's scene position so moved: the cat stands 4000 short of where a reset puts
// it, or the orbit misses it. The poses are every animation the cat has. PhotoBackground draws the
// chosen picture behind the cat.
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static void PhotoCat()
        {
            Common();
            GameObject.Find("Main Camera").name = "Camera";
            Cat(new Vector3(17.65f, -52.27f, -318.75f));
            Script(Obj("PhotoBackground"), "PhotoBackground");
            Script(Obj("Script"), "PhotoCatScript");
        }
    }
}
