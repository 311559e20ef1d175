// The level table, continued: the cat, as every level with a cat holds it. "Cub" with the bones the
// code looks up by path (the head with its eyes, the feet, "CameraBone"), the collar and pendant
// models, a fur body, its Animation with a clip for every animation a sequence or the code names,
// and the scripts on the cat; and the animation dummies that items and the camera follow.
// The cat stands at its position facing -z: the bones' rest pose looks that way (a Biped rig's
// Bip01 is turned -90 degrees about x, so the head looks along its local up and the eyes along -x).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>The cat's animation clips, name and length in seconds. Levels add their own with CatClip.</summary>
        static readonly Dictionary<string, float> s_catClips = new Dictionary<string, float>
        {
            // at home: idles and desires
            { "Cat_Idle", 2f },
            { "Cat_Idle_LookAround", 3f },
            { "Cat_Idle_Scratch", 2.5f },
            { "Cat_Idle_Yawn", 2f },
            { "Cat_Idle_Stretch", 3f },
            { "Cat_Thirsty_LookAround", 2f },
            { "Cat_Hungry_LookAround", 2f },
            { "Cat_Dirty_Shake", 2f },
            { "Cat_Affection_Rub", 2.5f },
            { "Cat_Playful_Pounce", 2f },
            // fetching a bowl or a toy in the mouth, waiting with it, putting it back (the item carrying
            // test names these too)
            { "Cat_GetToy_FoodWaterBowl_MouthIn", 2f },
            { "Cat_GetToy_FoodWaterBowl_MouthLoop", 2f },
            { "Cat_GetToy_FoodWaterBowl_MouthOutRefuse", 2f },
            { "Cat_GetToy_SmallBall_MouthIn", 2f },
            { "Cat_GetToy_SmallBall_MouthLoop", 2f },
            { "Cat_GetToy_SmallballExit", 2f },
            { "Cat_GetToy_Rope_MouthIn", 2f },
            { "Cat_GetToy_Rope_MouthLoop", 2f },
            { "Cat_GetToy_Rope_MouthOutRefuse", 2f },
            // actions: eating and drinking (head down at the bowl for the 4.2 s and 3.5 s that
            // MainInteractionScript waits), arriving, adoption, rank up
            { "Cat_Eat_In", 1.5f },
            { "Cat_Eat_Loop", 3f },
            { "Cat_Eat_Out", 1.5f },
            { "Cat_Drink_In", 1.5f },
            { "Cat_Drink_Loop", 2.5f },
            { "Cat_Drink_Out", 1.5f },
            { "Cat_RunIn", 2f },
            { "Cat_Adopt_Greet", 3f },
            { "Cat_Celebrate", 3f },
        };

        /// <summary>The item dummies' clips: the bowl's part in eating and drinking.</summary>
        static readonly string[] s_itemClips = { "Cat_Eat_In", "Cat_Eat_Loop", "Cat_Eat_Out", "Cat_Drink_In", "Cat_Drink_Loop", "Cat_Drink_Out" };

        const string c_spine = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Spine3";

        /// <summary>Adds an animation clip to every cat built after this (a level's own animations).</summary>
        public static void CatClip(string name, float length)
        {
            s_catClips[name] = length;
        }

        /// <summary>The cat "Cub" at a position, facing -z, with its bones, models, clips and scripts.</summary>
        public static GameObject Cat(Vector3 position)
        {
            GameObject cub = Obj("Cub");
            cub.transform.position = position;

            // the skeleton: the head with its eyes, the front paws, the hind feet
            GameObject bip = Bone(cub, "Bip01", new Vector3(0f, 25f, 0f));
            bip.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            GameObject spine3 = Chain(bip, c_spine.Substring("Bip01/".Length), Vector3.zero);
            GameObject head = Chain(spine3, "Bip01 Neck/Bip01 Neck1/Bip01 Head", new Vector3(0f, 5f, 5f));
            foreach (string side in new[] { "L", "R" })
            {
                float x = side == "L" ? -3f : 3f;
                GameObject eye = Bone(head, "Bip01 " + side + " Eyeball", new Vector3(x, 5f, 2f));
                eye.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
                Chain(spine3, "Bip01 " + side + " Clavicle/Bip01 " + side + " UpperArm/Bip01 " + side + " Forearm/Bip01 " + side + " Hand/Bip01 " + side + " Finger0", new Vector3(x, 10f, -25f));
                Chain(cub.transform.Find("Bip01/Bip01 Pelvis").gameObject, "Bip01 " + side + " Thigh/Bip01 " + side + " Calf/Bip01 " + side + " HorseLink/Bip01 " + side + " Foot", new Vector3(x, -10f, -25f));
            }
            Bone(cub, "CameraBone", new Vector3(0f, 40f, -120f));

            // the collar and pendant models (CollarSwitcher shows the one for the breed) and the fur
            foreach (string model in new[] { "CollarModel", "CollarModel_Bear", "CollarModel_Large", "PendantModel", "PendantModel_Bear", "PendantModel_Large" })
            {
                Obj(model, null, head).AddComponent<MeshRenderer>();
            }
            Material fur = new Material(Shader.Find("Fur")) { name = "Cat_Fur" };
            fur.mainTexture = new Texture2D(256, 256) { name = "Cat_Fur" };
            SkinnedMeshRenderer body = Obj("Body", null, cub).AddComponent<SkinnedMeshRenderer>();
            body.sharedMesh = new Mesh();
            body.sharedMaterial = fur;

            Script(cub, "CubUtils");
            Animation animation = cub.AddComponent<Animation>();
            foreach (KeyValuePair<string, float> clip in s_catClips)
            {
                animation.AddClip(new AnimationClip(clip.Key, clip.Value), clip.Key);
            }
            Script(cub, "HeadLookController");
            Script(cub, "HeadLookBehaviour");
            Script(cub, "AnimationQueue");
            Script(cub, "ItemAttacher");
            Script(cub, "ItemAnimatingComponent");
            Script(cub, "CollarSwitcher");
            Script(cub, "FurDirtComponent", "initialReplaceNames", "Cat_Fur", "initialBaseTextureName", "Cat_Fur", "initialDirtTextureName", "Cat_Dirt");
            Script(cub, "FurMaterialSort");
            Script(cub, "AnimatedShadowCaster");
            cub.AddComponent<AudioSource>();
            return cub;
        }

        /// <summary>The dummies the items ("ItemAnimationDummy0/1") and the camera ("CameraAnimationDummy0/1")
        /// follow: each an AnimationQueue over the item's (or camera's) part of the cat's animations, and
        /// a first child bone that the item takes the pose of, relative to the cat.</summary>
        public static void CatDummies(Vector3 itemPosition)
        {
            for (int i = 0; i < 2; i++)
            {
                GameObject item = Obj("ItemAnimationDummy" + i);
                Animation animation = item.AddComponent<Animation>();
                foreach (string clip in s_itemClips)
                {
                    animation.AddClip(new AnimationClip(clip + "_Item", s_catClips[clip]), clip + "_Item");
                }
                Script(item, "AnimationQueue");
                Bone(item, "Bone", itemPosition);

                GameObject camera = Obj("CameraAnimationDummy" + i);
                camera.AddComponent<Animation>();
                Script(camera, "AnimationQueue");
                Bone(camera, "Bone", Vector3.zero);
            }
        }

        static GameObject Bone(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject bone = Obj(name, null, parent);
            bone.transform.localPosition = localPosition;
            bone.transform.localRotation = Quaternion.identity;
            return bone;
        }

        // a chain of bones by path under parent, the last one offset; returns the last
        static GameObject Chain(GameObject parent, string path, Vector3 lastOffset)
        {
            string[] names = path.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                Transform existing = parent.transform.Find(names[i]);
                parent = existing != null ? existing.gameObject : Bone(parent, names[i], i == names.Length - 1 ? lastOffset : Vector3.zero);
            }
            return parent;
        }
    }
}
