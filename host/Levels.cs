// The level table. Scenes are not part of the project: for each level that the game loads, this
// builds the objects that its code looks up (by name, tag or component), puts on them the scripts
// named by type name (resolved in the game assembly, as Unity does from a scene) and sets the
// inspector fields those scripts read, in their plainest working form.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static readonly Dictionary<string, Action> s_table = new Dictionary<string, Action>
        {
            { "SplashScreen", () => { Common(); Script(Obj("Splash"), "SplashScreenScript"); } },
            { "MainMenu", () => { Common(); Script(Obj("MainMenu"), "MainMenuScript"); } },
            { "MainInteraction", MainInteraction },
            { "StartScreen", StartScreen },
            { "Adoption", Adoption },
            { "ThrowingGame", ThrowingGame },
            { "TricksGame", TricksGame },
            { "SkippingGame", SkippingGame },
            { "PhotoCat", PhotoCat },
            { "AnimationTest", AnimationTest },
            { "ItemCarryingTest", ItemCarryingTest },
            { "IndividualAnimationTest", IndividualAnimationTest },
            { "HeadLookTest", HeadLookTest },
            { "TileStudio", TileStudio },
            { "Environment_Beach", () => Environment("Environment_Beach") },
            { "Environment_CherryBlossom", () => Environment("Environment_CherryBlossom") },
            { "Environment_Glacier", () => Environment("Environment_Glacier") },
            { "Environment_Glade", () => Environment("Environment_Glade") },
            { "Environment_Jungle", () => Environment("Environment_Jungle") },
            { "Environment_MountainLake", () => Environment("Environment_MountainLake") },
        };

        /// <summary>Player.LevelBuilder: builds a level by name; false for a level the game does not have.</summary>
        public static bool Build(string name)
        {
            Action build;
            if (!s_table.TryGetValue(name, out build)) return false;
            build();
            return true;
        }

        // Every level: the scene's common script and a main camera.
        internal static void Common()
        {
            Script(Obj("SceneCommon"), "SceneCommonScript");
            GameObject cam = Obj("Main Camera", "MainCamera");
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioSource>();
        }

        // the main camera in front of the cat at the origin, looking at it
        static void CameraOnTheCat()
        {
            GameObject camera = GameObject.Find("Main Camera");
            camera.transform.position = new Vector3(0f, 40f, -150f);
            camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 25f, 0f) - camera.transform.position);
        }

        internal static GameObject Obj(string name, string tag = null, GameObject parent = null)
        {
            GameObject go = new GameObject(name);
            if (tag != null) go.tag = tag;
            if (parent != null) go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>Adds the game's script of that type name, as a scene names it.</summary>
        internal static Component Script(GameObject go, string type, params object[] fields)
        {
            Component c = go.AddComponent(Type.GetType(type + ", Game", true));
            for (int i = 0; i + 1 < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            return c;
        }

        /// <summary>An inspector field of a script.</summary>
        internal static void Set(Component c, string field, object value)
        {
            FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) throw new MissingFieldException(c.GetType().Name, field);
            f.SetValue(c, value);
        }
    }
}
