// The level table, continued: the cat at home (MainInteraction; StartScreen, the same scene behind
// the intro), the adoption and the environments loaded into them.
// At home the cat stands at the origin facing the default camera; its bowls stand either side of it and
// its toys behind it, hidden until it fetches them. The inspector data (the animation sequences, the
// desire behaviours and the actions) is the plainest that plays every part the code has.
using System.Collections.Generic;
using System.Linq;
using GameCodeShared;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        static void MainInteraction()
        {
            Common();
            Home();
        }

        static void StartScreen()
        {
            Common();
            Home();
        }

        // The cat's scene: MainInteractionScript and DesiresScript on "Script" (DesiresScript first: its
        // Awake indexes the actions that MainInteractionScript's Awake looks up).
        static void Home()
        {
            Cameras(new Vector3(0f, 40f, -150f), "CameraLevelUp", new Vector3(60f, 35f, -110f));
            Obj("TouchSound").AddComponent<AudioSource>();
            Backdrop();

            ParticleEmitter[] levelUpFireworks = new ParticleEmitter[3];
            for (int i = 0; i < levelUpFireworks.Length; i++)
            {
                levelUpFireworks[i] = Particles("ParticlesLevelUp" + i);
            }
            foreach (string name in new[] { "ParticlesStrokeSuccessFirework", "ParticlesStrokeSuccessRings", "ParticlesFingerSparkle", "ParticlesFood", "ParticlesWater" })
            {
                Particles(name);
            }

            // the props, hidden until used: the bowls either side of the cat, the toys behind it
            Prop(UnlockableItemID.Bowl_Food, new Vector3(-30f, 0f, -25f));
            Prop(UnlockableItemID.Bowl_Water, new Vector3(30f, 0f, -25f));
            foreach (UnlockableItemID toy in Toys())
            {
                Prop(toy, new Vector3(0f, 0f, 40f));
            }
            CatDummies(new Vector3(0f, 0f, -25f));
            foreach (KeyValuePair<string, float> clip in s_strokingClips)
            {
                CatClip(clip.Key, clip.Value);
            }
            Cat(Vector3.zero);

            AnimSequence[] sequences = HomeSequences();
            AnimSequence[] stroking = StrokingSequences();
            Transitions(sequences.Concat(stroking).ToArray());
            // a new cat arrives hungry: its first request teaches feeding
            GameObject script = Obj("Script");
            Script(script, "DesiresScript", "actions", HomeActions(), "initialHunger", 1f);
            Script(script, "MainInteractionScript",
                "defaultState", sequences[0],
                "otherStates", sequences,
                "idleBehaviour", Behaviour(2, new[] { "IdleLookAround", "IdleScratch", "IdleYawn", "IdleStretch" }),
                "thirstBehaviour", Behaviour(0, new[] { "ThirstyLookAround" }, Fetch("FetchBowlWait", Drinks(), "FetchBowlRefuse")),
                "hungerBehaviour", Behaviour(0, new[] { "HungryLookAround" }, Fetch("FetchBowlWait", Foods(), "FetchBowlRefuse")),
                "dirtinessBehaviour", Behaviour(0, new[] { "DirtyShake" }),
                "affectionBehaviour", Behaviour(1, new[] { "AffectionRub" }),
                "playfulnessBehaviour", Behaviour(0, new[] { "PlayfulPounce" },
                    Fetch("FetchBallWait", Names(Balls()), "FetchBallRefuse"),
                    Fetch("FetchRopeWait", Names(Ropes()), "FetchRopeRefuse")),
                "levelUpSequences", new[] { "LevelUp" },
                "levelUpPFX", System.Array.ConvertAll(levelUpFireworks, e => e.gameObject));

            StrokeAndClean(stroking);
        }

        // The adoption: the chosen cat runs in, the camera moves to the adopt shot. AdoptionScript comes
        // before SceneCommonScript so that its Awake sets the adoption's environment (the Glade) before
        // SceneCommonScript's Awake loads the loaded environment.
        static void Adoption()
        {
            AnimSequence idle = Seq("Idle", 0, Anim("Cat_Idle"));
            AnimSequence runIn = Seq("AdoptRunIn", -1, Anim("Cat_RunIn", false, true));
            Transitions(new[] { idle, runIn });
            Script(Obj("Adoption"), "AdoptionScript", "defaultState", idle, "runInSequence", runIn);

            Common();
            Cameras(new Vector3(0f, 40f, -150f), "CameraAdopt", new Vector3(0f, 32f, -90f));
            Backdrop();
            Cat(Vector3.zero);
        }

        // An environment, loaded additively into a scene that has the cat: its lights with their light
        // settings, the ground and sky around the cat, the cat's place when it was made ("CatDummy") and
        // an editor helper.
        static void Environment(string _name)
        {
            Color sun = Color.white, ambient = new Color(0.3f, 0.3f, 0.35f, 1f);
            float intensity = 1f;
            switch (_name)
            {
                case "Environment_Beach": sun = new Color(1f, 0.95f, 0.8f, 1f); intensity = 1.2f; ambient = new Color(0.45f, 0.45f, 0.4f, 1f); break;
                case "Environment_CherryBlossom": sun = new Color(1f, 0.85f, 0.9f, 1f); ambient = new Color(0.35f, 0.3f, 0.35f, 1f); break;
                case "Environment_Glacier": sun = new Color(0.85f, 0.9f, 1f, 1f); intensity = 1.1f; ambient = new Color(0.4f, 0.45f, 0.5f, 1f); break;
                case "Environment_Glade": sun = new Color(1f, 0.95f, 0.85f, 1f); ambient = new Color(0.3f, 0.35f, 0.3f, 1f); break;
                case "Environment_Jungle": sun = new Color(0.9f, 1f, 0.8f, 1f); intensity = 0.8f; ambient = new Color(0.25f, 0.3f, 0.25f, 1f); break;
                case "Environment_MountainLake": sun = new Color(0.95f, 0.95f, 1f, 1f); ambient = new Color(0.3f, 0.32f, 0.4f, 1f); break;
            }

            GameObject main = EnvironmentLight(_name + "_Sun", sun, intensity, new Vector3(50f, -30f, 0f));
            Script(main, "GlobalLightSettings", "_XNAAmbient", ambient, "_XNAAmbientScale", 1f, "_CubePlusY", ambient, "_CubeMinusY", ambient * 0.5f);
            Script(main, "XNAPreviewLightSettings", "Light", XNAPreviewLightSettings.LightIndex.One);
            Script(EnvironmentLight(_name + "_Fill", sun * 0.5f, intensity, new Vector3(20f, 150f, 0f)), "XNAPreviewLightSettings", "Light", XNAPreviewLightSettings.LightIndex.Two);
            Script(EnvironmentLight(_name + "_Rim", ambient, intensity, new Vector3(-10f, 90f, 0f)), "XNAPreviewLightSettings", "Light", XNAPreviewLightSettings.LightIndex.Three);

            Obj(_name + "_Ground", "Environment");
            Obj(_name + "_Sky", "NoModel");
            Obj("CatDummy", "CatDummy");
            Obj(_name + "_Gizmos", "EditorOnly");
        }

        static GameObject EnvironmentLight(string name, Color colour, float intensity, Vector3 angles)
        {
            GameObject go = Obj(name);
            Light light = go.AddComponent<Light>();
            light.type = LightType.Directional;
            light.color = colour;
            light.intensity = intensity;
            go.transform.rotation = Quaternion.Euler(angles);
            return go;
        }

        // "Camera" (the main camera: CameraAngleSwitcher moves it between the shots), "CameraDefault" and
        // another shot, both cameras that do not render, looking at the cat.
        static void Cameras(Vector3 defaultPosition, string otherShot, Vector3 otherPosition)
        {
            GameObject shot = Shot("CameraDefault", defaultPosition);
            Shot(otherShot, otherPosition);
            GameObject camera = GameObject.Find("Main Camera");
            camera.name = "Camera";
            camera.transform.position = shot.transform.position;
            camera.transform.rotation = shot.transform.rotation;
            camera.camera.fieldOfView = shot.camera.fieldOfView;
            Script(camera, "CameraAngleSwitcher");
        }

        static GameObject Shot(string name, Vector3 position)
        {
            return Shot(name, position, new Vector3(0f, 25f, 0f));
        }

        static GameObject Shot(string name, Vector3 position, Vector3 target)
        {
            GameObject go = Obj(name);
            Camera camera = go.AddComponent<Camera>();
            camera.enabled = false;
            camera.fieldOfView = 40f;
            go.transform.position = position;
            go.transform.rotation = Quaternion.LookRotation(target - position);
            return go;
        }

        // the room the scene was made in, replaced by the home environment when the level starts
        static void Backdrop()
        {
            Obj("Room", "TheBackdrop");
            EnvironmentLight("RoomLight", Color.white, 1f, new Vector3(50f, 0f, 0f));
        }

        static ParticleEmitter Particles(string name)
        {
            return Obj(name).AddComponent<ParticleEmitter>();
        }

        static void Prop(UnlockableItemID id, Vector3 position)
        {
            GameObject prop = Obj(id.ToString());
            prop.transform.position = position;
            Obj("Model", null, prop).AddComponent<MeshRenderer>();
            Script(prop, "MainInteractionProp");
        }

        // ---- the animation sequences at home: the first is the idle the cat rests in

        static AnimSequence[] HomeSequences()
        {
            AnimSequence[] sequences =
            {
                Seq("Idle", 0, Anim("Cat_Idle")),
                Seq("IdleLookAround", -1, Anim("Cat_Idle_LookAround")),
                Seq("IdleScratch", -1, Anim("Cat_Idle_Scratch")),
                Seq("IdleYawn", -1, Anim("Cat_Idle_Yawn")),
                Seq("IdleStretch", -1, Anim("Cat_Idle_Stretch")),
                Seq("ThirstyLookAround", -1, Anim("Cat_Thirsty_LookAround")),
                Seq("HungryLookAround", -1, Anim("Cat_Hungry_LookAround")),
                Seq("DirtyShake", -1, Anim("Cat_Dirty_Shake")),
                Seq("AffectionRub", -1, Anim("Cat_Affection_Rub")),
                Seq("PlayfulPounce", -1, Anim("Cat_Playful_Pounce")),
                // fetching: the item shows in the cat's mouth from the signal on, until the signal ends
                Seq("FetchBowlWait", 1, Anim("Cat_GetToy_FoodWaterBowl_MouthIn", true), Anim("Cat_GetToy_FoodWaterBowl_MouthLoop", true)),
                Seq("FetchBowlRefuse", -1, Anim("Cat_GetToy_FoodWaterBowl_MouthOutRefuse", true)),
                Seq("FetchBallWait", 1, Anim("Cat_GetToy_SmallBall_MouthIn", true), Anim("Cat_GetToy_SmallBall_MouthLoop", true)),
                Seq("FetchBallRefuse", -1, Anim("Cat_GetToy_SmallballExit", true)),
                Seq("FetchRopeWait", 1, Anim("Cat_GetToy_Rope_MouthIn", true), Anim("Cat_GetToy_Rope_MouthLoop", true)),
                Seq("FetchRopeRefuse", -1, Anim("Cat_GetToy_Rope_MouthOutRefuse", true)),
                // actions: the head is down at the bowl while the signal lasts
                Seq("Eat", -1, Anim("Cat_Eat_In", true), Anim("Cat_Eat_Loop", true), Anim("Cat_Eat_Out")),
                Seq("Drink", -1, Anim("Cat_Drink_In", true), Anim("Cat_Drink_Loop", true), Anim("Cat_Drink_Out")),
                Seq("Adopt", -1, Anim("Cat_RunIn", false, true), Anim("Cat_Adopt_Greet")),
                Seq("Arrive", -1, Anim("Cat_RunIn", false, true)),
                Seq("LevelUp", -1, Anim("Cat_Celebrate")),
            };
            return sequences;
        }

        static AnimSequence Seq(string name, int loopPoint, params AnimSequenceItem[] anims)
        {
            return new AnimSequence { name = name, loopPoint = loopPoint, anims = anims };
        }

        static AnimSequenceItem Anim(string name, bool signal = false, bool repositionAtEnd = false)
        {
            return new AnimSequenceItem { name = name, signalOnStart = signal, repositionAtEnd = repositionAtEnd };
        }

        // each sequence hands over to any other straight away
        static void Transitions(AnimSequence[] sequences)
        {
            foreach (AnimSequence from in sequences)
            {
                List<AnimSequenceTransition> transitions = new List<AnimSequenceTransition>();
                foreach (AnimSequence to in sequences)
                {
                    if (to != from)
                    {
                        transitions.Add(new AnimSequenceTransition { destSequence = to.name, runThisNext = to.name });
                    }
                }
                from.transitions = transitions.ToArray();
            }
        }

        static CatDesireBehaviour Behaviour(int firstUninterruptable, string[] idles, params CatDesireBehaviourFetch[] fetches)
        {
            return new CatDesireBehaviour { idleAnims = idles, firstUninteruptableIdle = firstUninterruptable, fetches = fetches.Length > 0 ? fetches : null };
        }

        static CatDesireBehaviourFetch Fetch(string wait, string[] actions, string refuse)
        {
            return new CatDesireBehaviourFetch { waitAnim = wait, actions = actions, refuseAnim = refuse };
        }

        // ---- the stroking and cleaning game (StrokeAndCleanScript on "Script_StrokeAndClean")
        // A tap on the cat strokes it through three positions; a care item from the inventory cleans it
        // through three others (the brush and both sponges share them, each with its own effects). Each
        // position is a camera shot, with the lines (stroking) or areas (cleaning) to stroke and the cat's
        // outline on the screen in that shot: circles in screen heights from the centre of the screen, y down
        // (StrokingTouchSystem.NormaliseTouchPosition). A line is stroked along the order of its circles.

        static readonly Dictionary<string, float> s_strokingClips = new Dictionary<string, float>
        {
            { "Cat_Stroke_Head_Idle", 2f },
            { "Cat_Stroke_Back_Idle", 2f },
            { "Cat_Stroke_Chin_Idle", 2f },
            { "Cat_Stroke_Enjoy", 2f },
            { "Cat_Stroke_Happy", 2f },
            { "Cat_Clean_Side_Idle", 2f },
            { "Cat_Clean_Shake", 2f },
        };

        // the cat's poses while stroked (looping), its pleasure while stroked steadily, and its celebrations
        static AnimSequence[] StrokingSequences()
        {
            return new[]
            {
                Seq("StrokeHeadIdle", 0, Anim("Cat_Stroke_Head_Idle")),
                Seq("StrokeBackIdle", 0, Anim("Cat_Stroke_Back_Idle")),
                Seq("StrokeChinIdle", 0, Anim("Cat_Stroke_Chin_Idle")),
                Seq("StrokeEnjoy", 0, Anim("Cat_Stroke_Enjoy")),
                Seq("StrokeHappy", -1, Anim("Cat_Stroke_Happy")),
                Seq("CleanSideIdle", 0, Anim("Cat_Clean_Side_Idle")),
                Seq("CleanShake", -1, Anim("Cat_Clean_Shake")),
            };
        }

        static void StrokeAndClean(AnimSequence[] sequences)
        {
            Camera head = Shot("CameraStrokeHead", new Vector3(0f, 52f, -40f), new Vector3(0f, 32f, -5f)).camera;
            Camera back = Shot("CameraStrokeBack", new Vector3(-35f, 60f, 22f), new Vector3(0f, 28f, 8f)).camera;
            Camera chin = Shot("CameraStrokeChin", new Vector3(0f, 16f, -38f), new Vector3(0f, 22f, -6f)).camera;
            Camera side = Shot("CameraCleanSide", new Vector3(-55f, 26f, 5f), new Vector3(0f, 20f, 5f)).camera;

            // the cat's outline in each shot: its head and body
            StrokingComponent[] headCat = { Stroke("CatInHeadShot", "StrokingArea", C(0f, 0.05f, 0.33f), C(0f, 0.45f, 0.35f)) };
            StrokingComponent[] backCat = { Stroke("CatInBackShot", "StrokingArea", C(0.32f, -0.12f, 0.27f), C(0.1f, 0.12f, 0.35f), C(-0.2f, 0.15f, 0.2f)) };
            StrokingComponent[] chinCat = { Stroke("CatInChinShot", "StrokingArea", C(0f, -0.3f, 0.39f), C(0f, 0.25f, 0.45f)) };
            StrokingComponent[] sideCat = { Stroke("CatInSideShot", "StrokingArea", C(0.28f, -0.26f, 0.22f), C(0.05f, 0.05f, 0.4f)) };

            string[] enjoy = { "StrokeEnjoy" }, happy = { "StrokeHappy" }, shake = { "CleanShake" };
            StrokingPositionData[] positions =
            {
                // stroking: over the head from the brow, down the back from the neck, up the throat to the chin
                Position("StrokeHead", head, "StrokeHeadIdle", enjoy, happy, headCat, "StrokeBack",
                    Stroke("StrokeHeadLine", "StrokingLine", C(0f, 0.12f, 0.08f), C(0f, -0.02f, 0.08f), C(0f, -0.16f, 0.08f), C(0f, -0.28f, 0.08f))),
                Position("StrokeBack", back, "StrokeBackIdle", enjoy, happy, backCat, "StrokeChin",
                    Stroke("StrokeBackLine", "StrokingLine", C(0.22f, -0.11f, 0.08f), C(0.08f, -0.04f, 0.08f), C(-0.06f, 0.03f, 0.08f), C(-0.2f, 0.1f, 0.08f))),
                Position("StrokeChin", chin, "StrokeChinIdle", enjoy, happy, chinCat, null,
                    Stroke("StrokeChinLine", "StrokingLine", C(0f, 0.22f, 0.08f), C(0f, 0.1f, 0.08f), C(0f, -0.02f, 0.08f), C(0f, -0.12f, 0.08f))),
                // cleaning: the back, the flank, the head
                Position("CleanBack", back, "StrokeBackIdle", null, shake, backCat, "CleanSide",
                    Stroke("CleanBackArea", "StrokingArea", C(0.15f, -0.07f, 0.1f), C(0f, 0f, 0.1f), C(-0.15f, 0.07f, 0.1f))),
                Position("CleanSide", side, "CleanSideIdle", null, shake, sideCat, "CleanHead",
                    Stroke("CleanSideArea", "StrokingArea", C(-0.1f, 0.04f, 0.1f), C(0.1f, 0.04f, 0.1f))),
                Position("CleanHead", head, "StrokeHeadIdle", null, shake, headCat, null,
                    Stroke("CleanHeadArea", "StrokingArea", C(0f, -0.05f, 0.15f))),
            };

            // the effects that follow the finger: sparkles when stroking, fluff where the brush covers fur,
            // bubbles where a sponge does and water dripping from it
            StrokingEffectsSpec strokingEffects = new StrokingEffectsSpec { continuousTouchEmitters = new[] { Emitter("StrokingSparkles") } };
            StrokingEffectsSpec brushEffects = new StrokingEffectsSpec { coverageMode = true, coverageTouchEmitterPrefabs = new[] { Emitter("BrushFluff") } };
            StrokingParticles drips = Emitter("SpongeDrips");
            drips.particleEmitter.minEmission = 4f;
            drips.particleEmitter.maxEmission = 8f;
            Script(drips.gameObject, "StrokingDrips");
            StrokingEffectsSpec spongeEffects = new StrokingEffectsSpec { coverageMode = true, coverageTouchEmitterPrefabs = new[] { Emitter("SpongeBubbles") }, dumpedTouchEmitterPrefabs = new[] { drips } };

            Script(Obj("Script_StrokeAndClean"), "StrokeAndCleanScript",
                "strokingAnimations", sequences,
                "strokingPositions", positions,
                "firstPositionStroking", "StrokeHead", "effectsStroking", strokingEffects,
                "firstPositionNylonBrush", "CleanBack", "effectsNylonBrush", brushEffects,
                "firstPositionSpongeBasic", "CleanBack", "effectsSpongeBasic", spongeEffects,
                "firstPositionSpongePaw", "CleanBack", "effectsSpongePaw", spongeEffects);
        }

        // a position: one stroke along a line here (0.34 to 0.47 screen heights) is distance enough to complete it
        static StrokingPositionData Position(string name, Camera shot, string idle, string[] reactions, string[] celebrations, StrokingComponent[] cat, string next, StrokingComponent stroke)
        {
            return new StrokingPositionData
            {
                name = name, cameraAngle = shot, idleSequence = idle, reactionSequences = reactions, celebrationSequences = celebrations,
                strokes = new[] { stroke }, cubExtent = cat, requiredDistance = 0.25f, nextPosition = next,
            };
        }

        // a line or area ("StrokingLine", "StrokingArea") over its circles, each circle with its editor gizmo
        static StrokingComponent Stroke(string name, string type, params Circle[] circles)
        {
            GameObject go = Obj(name);
            StrokingComponent stroke = (StrokingComponent)Script(go, type, "screenPositions", new List<Circle>(circles));
            for (int i = 0; i < circles.Length; i++)
            {
                Script(Obj("Circle" + i, null, go), "StrokingCircleGizmo", "parentStroke", stroke, "indexInStroke", i);
            }
            return stroke;
        }

        static Circle C(float x, float y, float radius)
        {
            return new Circle(new Vector2(x, y), radius);
        }

        static StrokingParticles Emitter(string name)
        {
            GameObject go = Obj(name);
            go.AddComponent<ParticleEmitter>();
            return (StrokingParticles)Script(go, "StrokingParticles");
        }

        // ---- the actions the code applies by name, and the fetched items (named by item ID)

        static CatDesireAction[] HomeActions()
        {
            List<CatDesireAction> actions = new List<CatDesireAction>();
            actions.Add(new CatDesireAction { name = "Adopt", animSequence = "Adopt", startOffscreen = true });
            actions.Add(new CatDesireAction { name = "Arrive", animSequence = "Arrive", startOffscreen = true });
            foreach (string food in Foods())
            {
                actions.Add(new CatDesireAction { name = food, unlockableItem = UnlockableItemID.Bowl_Food, stackableItem = (StackableItemID)System.Enum.Parse(typeof(StackableItemID), food), animSequence = "Eat", particles = "ParticlesFood", effects = Lower(CatDesireID.Hunger, 0f, XPRewardType.Feed) });
            }
            foreach (string drink in Drinks())
            {
                actions.Add(new CatDesireAction { name = drink, unlockableItem = UnlockableItemID.Bowl_Water, stackableItem = (StackableItemID)System.Enum.Parse(typeof(StackableItemID), drink), animSequence = "Drink", particles = "ParticlesWater", effects = Lower(CatDesireID.Thirst, 0f, XPRewardType.Water) });
            }
            // a care item starts the cleaning game, whose positions each lower the dirtiness a step
            for (UnlockableItemID item = UnlockableItemID.Cleaning_NylonBrush; item <= UnlockableItemID.Cleaning_SpongePaw; item++)
            {
                actions.Add(new CatDesireAction { name = item.ToString(), unlockableItem = item, notOnSceneStart = true });
                for (int step = 1; step <= 3; step++)
                {
                    actions.Add(new CatDesireAction { name = item.ToString() + step, unlockableItem = item, effects = Lower(CatDesireID.Dirtiness, 1f - step / 3f, XPRewardType.Clean) });
                }
            }
            for (int step = 1; step <= 3; step++)
            {
                actions.Add(new CatDesireAction { name = "Stroked" + step, effects = Lower(CatDesireID.Affection, 1f - step / 3f, XPRewardType.Stroke) });
            }
            actions.Add(new CatDesireAction { name = "PlayedGame", effects = Lower(CatDesireID.Playfulness, 0f, XPRewardType.FreePlay) });
            actions.Add(new CatDesireAction { name = "PlayedChallenge", effects = Lower(CatDesireID.Playfulness, 0f, XPRewardType.FreePlay) });
            foreach (UnlockableItemID toy in Toys())
            {
                actions.Add(new CatDesireAction { name = toy.ToString(), unlockableItem = toy });
            }
            return actions.ToArray();
        }

        // sets a desire down to a value, with one XP reward of the type when the cat had that desire
        static CatDesireActionEffect[] Lower(CatDesireID desire, float to, XPRewardType reward)
        {
            return new[] { new CatDesireActionEffect { desire = desire, setValue = to, XPRewardSize = 1, XPOfType = reward } };
        }

        static string[] Foods()
        {
            return Stackables(StackableItemID.Food_Banana, StackableItemID.Food_ChickenDrumstick);
        }

        static string[] Drinks()
        {
            return Stackables(StackableItemID.Drink_Water, StackableItemID.Drink_Milk);
        }

        static string[] Stackables(StackableItemID first, StackableItemID last)
        {
            List<string> names = new List<string>();
            for (StackableItemID id = first; id <= last; id++)
            {
                names.Add(id.ToString());
            }
            return names.ToArray();
        }

        static List<UnlockableItemID> Balls()
        {
            return Unlockables(IDs.FirstSmallBall, IDs.LastSmallBall);
        }

        static List<UnlockableItemID> Ropes()
        {
            return Unlockables(IDs.FirstSkippingRope, IDs.LastSkippingRope);
        }

        // the items that the game has from one ID to another
        static List<UnlockableItemID> Unlockables(UnlockableItemID first, UnlockableItemID last)
        {
            List<UnlockableItemID> ids = new List<UnlockableItemID>();
            for (UnlockableItemID id = first; id <= last; id++)
            {
                if (System.Enum.IsDefined(typeof(UnlockableItemID), id)) ids.Add(id);
            }
            return ids;
        }

        static List<UnlockableItemID> Toys()
        {
            List<UnlockableItemID> toys = Balls();
            toys.AddRange(Ropes());
            return toys;
        }

        static string[] Names(List<UnlockableItemID> ids)
        {
            return ids.ConvertAll(id => id.ToString()).ToArray();
        }
    }
}
