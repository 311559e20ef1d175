// The level table, continued: the test levels and tools. AnimationTest and ItemCarryingTest are loaded
// from the inventory; IndividualAnimationTest, HeadLookTest and TileStudio are started with --level.
// The cat stands at the origin facing "Camera", which the testers turn to look at it. The tile studio
// was driven from an editor window: TileStudioWindow holds its tiles and backdrops and snaps the cat's
// breed (key O) or every breed (key A), its CatReplacer holding a cat for each; the tiles are written to
// the project's Tiles folder, beside the data.
using System.Collections.Generic;
using System.IO;
using GameCodeShared;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static void AnimationTest()
        {
            TestScene();
            ParticleEmitter happy = Particles("ParticlesHappy");
            Script(Obj("Script"), "AnimationTesterScript", "happyPFX", happy.gameObject);
        }

        // the items carried, by the names the tester finds them by, out of the way until carried
        static void ItemCarryingTest()
        {
            TestScene();
            foreach (string item in new[] { "Skipping_Basic_Bundle", "Drink_Bowl_Silver", "Food_Bowl_Purple", "SmallBall_Cricket", "SmallBalls_Cocnut" })
            {
                Obj(item).transform.position = new Vector3(0f, -100f, 0f);
            }
            Script(Obj("Script"), "ItemCarryingTesterScript");
        }

        static void IndividualAnimationTest()
        {
            Script(TestScene(), "IndividualAnimationTest", "m_anims", new List<string> { "Cat_Idle_Yawn", "Cat_Idle_Stretch" });
        }

        static void HeadLookTest()
        {
            Script(TestScene(), "HeadLookTest");
        }

        // the snapshot camera renders into a texture that tiles are read from, its backdrop behind the cat;
        // the props the tiles may show attached
        static void TileStudio()
        {
            TestCamera();
            GameObject cats = Obj("Cats");
            Script(cats, "CatReplacer");
            for (CatID breed = CatID.Cheetah; breed <= CatID.SandCat; breed++)
            {
                GameObject cat = Cat(Vector3.zero);
                cat.name = breed.ToString();
                cat.transform.parent = cats.transform;
            }
            GameObject snap = Obj("SnapshotCamera");
            snap.AddComponent<Camera>().targetTexture = new RenderTexture(256, 256, 24);
            Script(snap, "BackdropBitmap");
            Prop(UnlockableItemID.Bowl_Food, Vector3.zero);
            Prop(UnlockableItemID.Bowl_Water, Vector3.zero);
            Prop(UnlockableItemID.Skipping_Basic, Vector3.zero);

            TileSettings idle = new TileSettings { name = "Idle", cameraPos = new Vector3(0f, 40f, -120f), animName = "Cat_Idle", animPos = 0.5f, attached = "none", backBitmap = "Backdrop_Room" };
            TileSettings eat = new TileSettings { name = "FoodBowl", cameraPos = new Vector3(20f, 35f, -100f), animName = "Cat_Eat_Loop", animPos = 0.25f, attached = "foodbowl", backBitmap = "Backdrop_Room", frontBitmap = "Frame", useOverlay = true };
            Texture2D[] backdrops = { new Texture2D(256, 256) { name = "Backdrop_Room" }, new Texture2D(173, 173) { name = "Frame" } };
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "../Tiles"));
            GameObject studio = Obj("TileStudio");
            Script(studio, "TileStudioScript");
            TileStudioWindow window = studio.AddComponent<TileStudioWindow>();
            window.tiles = new[] { idle, eat };
            window.backdrops = backdrops;
        }

        // the main camera as "Camera" in front of the cat, and the cat
        static GameObject TestScene()
        {
            TestCamera();
            return Cat(Vector3.zero);
        }

        static void TestCamera()
        {
            Common();
            CameraOnTheCat();
            GameObject.Find("Main Camera").name = "Camera";
        }
    }

    /// <summary>The tile studio's editor window: its buttons Snap One, for the cat's breed, and Snap All, for
    /// every breed, are the keys O and A.</summary>
    public sealed class TileStudioWindow : MonoBehaviour
    {
        public TileSettings[] tiles;
        public Texture2D[] backdrops;

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.O)) GetComponent<TileStudioScript>().DoSnapOne(tiles, backdrops);
            if (Input.GetKeyDown(KeyCode.A)) GetComponent<TileStudioScript>().DoSnapAll(tiles, backdrops);
        }
    }
}
