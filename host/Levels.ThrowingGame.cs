// The level table, continued: the ThrowingGame level, in the home's room that the environment
// replaces. The player stands at the origin ("Camera", which the game raises to its height and turns
// to the hexagon of the cat's positions, 636 cm along -z); the cat stands at its start position there,
// facing the player. One item per ball and disc, named by its item ID, waits for BallGameScript to show
// the one played; their ThrownObjectParams keep every value at its default, so that BallConfig.xml and
// FlyingDiscConfig.xml give them. A stump to the front left obstructs throws that way, clear of the
// lines to the cat's positions.
using System.Linq;
using GameCodeShared;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static void ThrowingGame()
        {
            // the cat's animations in the game: ready, running between positions, the catches the game's
            // catch table names, and missing
            CatClip("Cat_Ball_Ready", 2f);
            CatClip("Cat_Ball_Run", 1f);
            CatClip("Cat_Ball_CatchLow", 1f);
            CatClip("Cat_Ball_CatchLeft", 1f);
            CatClip("Cat_Ball_CatchRight", 1f);
            CatClip("Cat_Ball_CatchJump", 1.2f);
            CatClip("Cat_Ball_Miss", 1.5f);

            Common();
            Backdrop();
            GameObject camera = GameObject.Find("Main Camera");
            camera.name = "Camera";
            camera.camera.fieldOfView = 45f;
            camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

            GameObject cub = Cat(new Vector3(110f, 0f, -446f));
            cub.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

            Particles("ThrownObjParticles");
            foreach (UnlockableItemID id in Balls().Concat(Unlockables(IDs.FirstFlyingDisc, IDs.LastFlyingDisc)))
            {
                GameObject item = Obj(id.ToString());
                item.AddComponent<MeshRenderer>();
                Script(item, "ThrownObjectParams");
            }

            GameObject stump = Obj("Obstruction_Stump");
            stump.transform.position = new Vector3(150f, 0f, -312f);
            Script(stump, "ThrowingGameObstruction", "m_diameter", 60f);

            // the dust the cat's feet kick up (tinted for the environment through its material) and the
            // sparkle of a happy cat
            ParticleEmitter kick = Particles("ParticlesKick");
            kick.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
            ParticleEmitter happy = Particles("ParticlesHappy");

            // the game's driver, snapped to the camera, with the audio its challenge counts down on
            GameObject game = Obj("BallGame");
            game.AddComponent<AudioSource>();
            Script(game, "BallGameScript", "m_kickParticles", kick.gameObject, "m_happyPFX", happy.gameObject);
        }
    }
}
