using System;
using System.Collections.Generic;

using MediaUtils;
using UnityEngine;
using Utils;
using GameCodeShared;
using FrontEnd;
using GUIEngine;
using static FrontEnd.Loading;
using System.Collections;

public class SceneCommonScript : MonoBehaviour
{
    //! Always preload the front end stuff
    protected static bool s_gameStartupDone = false;

	public void Awake()
	{
        // Fixed step matches the 30 fps target. maximumDeltaTime caps a single frame's step at 0.1
        // s.
        Application.targetFrameRate = 30;        // force 30fps
        Time.fixedDeltaTime = 1f / 30f;
        Time.maximumDeltaTime = 0.1f;

        enabled = true;

        if (!s_gameStartupDone)
        {
            s_gameStartupDone = true;

            iPhoneKeyboard.autorotateToPortrait = false;
            iPhoneKeyboard.autorotateToPortraitUpsideDown = false;
            iPhoneKeyboard.autorotateToLandscapeLeft = true;
            iPhoneKeyboard.autorotateToLandscapeRight = true;

            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            Screen.orientation = ScreenOrientation.AutoRotation;

            GameController.EnsureGameState();

            Utils.AudioConfig.SetMusicAndEffectVolume(GameState.MusicVolume, GameState.EffectVolume);
            VibrationState.Allowed = GameState.Vibration;

            LocalisedText.Init();

            FrontEnd.GUI.Initialize(new GUIRectangle(0, 0, Screen.width, Screen.height));
			FrontEnd.GUI.SetScene(Application.loadedLevelName);

            BlurManager.StaticInit();
        }

        // Create a sound emitter for the GUI so they can hear stuff
        var go = new GameObject();
        go.AddComponent<AudioSource>();
        FrontEnd.GUI.Audio = go.audio;

        // Create a shadow manager for all the furry animals
        ShadowManager.StaticInit();

        // Set the scene cat's position
        GameObject cubInScene = GameObject.Find("Cub");
        if (cubInScene != null)
        {
            // Current scene is the interactive one
            SetCatPos(cubInScene.transform.position);
        }

        // Hide the scene-terrain objects if we are going to load a new environment
        GameObject scenescape = GameObject.FindWithTag("TheBackdrop");
        // The backdrop exists only to be replaced. An environment id of 0 means none is loaded, so
        // the home environment is used.
        if (scenescape)
        {
            Destroy(scenescape);
            LoadEnvironment((GameController.LoadedEnvironment == 0) ? GameState.HomeEnvironment : GameController.LoadedEnvironment);                // Now add the actual environment we need (none loaded: the home one)
		}

        // Both stay null in scenes without a "Cub" object, which turns off the collar and dirt
        // updates.
        s_catCollar = (cubInScene != null) ? cubInScene.GetComponent<CollarSwitcher>() : null;
        s_catFur = (cubInScene != null) ? cubInScene.GetComponent<FurDirtComponent>() : null;

        if (s_catFur != null)
        {
            float brightness;
            var id = (GameController.LoadedEnvironment == 0) ? GameState.HomeEnvironment : GameController.LoadedEnvironment;     // if load environment is none (i.e. in cat room) then get the users home env to determine dirt brightness
            // An environment missing from the table is logged, and the fur keeps its previous
            // brightness.
            if (s_dirtBrightnessByEnvironment.TryGetValue(id, out brightness))
            {
                s_catFur.DirtBrightness = brightness;
            }
            else
            {
                Debug.LogError("Need to add dirt brightness entry for " + id + " to constructor");
            }
        }

        // Cleared so the first LateUpdate snaps to the real dirt instead of easing from a stale
        // value.
        s_currentVisualDirt = null;

        // Notify the animation sequences about it.
        AnimSequence.OnSceneStart();
	}

    public void Start()
    {
        // Set the collar if we can
        if (s_catCollar != null)
        {
            s_catCollar.CurrentCollar = BreedDatabase.GetCollarModelName(GameState.Cat.Breed);
            s_catCollar.CurrentPendant = BreedDatabase.GetPendantModelName(GameState.Cat.Breed);
        }
    }

    public void OnDestroy()
    {
        // Notify the animation sequences about it.
        AnimSequence.OnSceneEnd();
        isBackgroundLoaded = false;             // We can load an environment again once the level restarts.
    }

    public void Update()
    {
    }

    public static void DrawGUI()
    {
        FrontEnd.GUI.Draw(s_GUIDeltaTime);
    }

    public void LateUpdate()
    {
        // Advance pre-baked animations etc.
        SpriteBatchImpl.Advance(false);
        GameCodeShared.GlobalGestureSystem.Instance.Advance();

        // Move the dirtiness to the correct point, but do it slowly
        if (s_catFur != null)
        {
            float realDirt = DesiresScript.CalculateVisualDirtiness();
            if (!s_currentVisualDirt.HasValue)
            {
                s_catFur.OverallDirtiness = realDirt;
                s_currentVisualDirt = realDirt;
            }
            else
            {
                // Moves at most 0.3 per second. A full 0 to 1 swing takes about 3.3 s, and at 30
                // fps each step is about 0.01.
                float clean_speed = Time.deltaTime * 0.3f;     // roughly 30 seconds to clean all way
                s_currentVisualDirt = s_currentVisualDirt.Value + Mathf.Clamp(realDirt - s_currentVisualDirt.Value, -clean_speed, clean_speed);
                s_catFur.OverallDirtiness = s_currentVisualDirt.Value;
            }
        }

        // frame rate can slip, even if we ask for 30fps, so clamp our delta here to serve the GUI system
        if (s_lastRealTime != 0.0f)
        {
            // Clamped between half the fixed step (1/60 s) and maximumDeltaTime (0.1 s).
            s_GUIDeltaTime = Mathf.Clamp(Time.realtimeSinceStartup - s_lastRealTime, 0.5f * Time.fixedDeltaTime, Time.maximumDeltaTime);
        }
        else
        {
            s_GUIDeltaTime = Time.fixedDeltaTime;
        }
        s_lastRealTime = Time.realtimeSinceStartup;

        // Update the GUI system itself
        FrontEnd.GUI.Update(s_GUIDeltaTime);
        MusicPlayer.UpdateMusicBlending(s_GUIDeltaTime);
        UnityTextureDestroyer.Update();
        DrawGUI();

		if (FrontEnd.GUI.Exit)
		{
            // Saves before quitting so the exit does not lose state.
            GameState.Save();
			Application.Quit();
		}
	}

    protected static float s_GUIDeltaTime = 0.0f;
    protected static float s_lastRealTime = 0.0f;

    protected bool isBackgroundLoaded = false;

    //! Add the environment given + reset the terrain OK
    protected void LoadEnvironment(UnlockableItemID _id)
    {
        // Guarded per instance, so the existing lights are destroyed and a level is added only
        // once per scene.
        if (!isBackgroundLoaded)
        {
            // Scene lights are removed first so only the environment's lights remain after the
            // additive load.
            Light[] sceneLights = FindObjectsOfType(typeof(Light)) as Light[];
            foreach (Light l in sceneLights)
                Destroy(l.gameObject);

			// Load the thing
			Application.LoadLevelAdditive(_id.ToString());
            // Deferred, because the additively loaded objects are not available yet in this frame.
            StartCoroutine(DeferredDeleteEditorObjects());
            isBackgroundLoaded = true;
        }
    }

    // Called when the game is paused/unpaused
    private void OnApplicationPause(bool _pause)
    {
        Dbg.Log("OnPause:" + _pause);

        // Pause saves and resume runs the restart fix-ups. The cache clear and the fur reset below
        // run in both cases.
        if (_pause)
        {
            // On sleep, save away the data
            GameState.Save();
        }
        else
        {
            // Actions to do when the app is resumed -- i.e. backend data gets set up now
            OnAppRestart();
        }

        // Clear the texture (asset) cache in case it has been trashed by the fact the device was locked.
        SpriteBatchImpl.ClearCache();

        // Re-initialise the fur materials which might also have gone.
        GameObject cat = GameObject.Find("Cub");
        if (cat != null)
        {
            FurMaterialSort fur = cat.GetComponent<FurMaterialSort>();
            if (fur != null)
                fur.Start();
        }
    }

    // The app has just been restarted. Fixup things here.
    public static void OnAppRestart()
    {
        // Advance any timing based data so that the movement, daily environments, etc. are up to date
        GameState.OnRestart();

        // Restart the main interaction if the home screen has been left showing for over an hour
        float deltaSec = GameState.InspectOutOfGameTime();
        // 3600 s is one hour. The reset happens only if the home screen is both active and fully
        // shown.
        bool resetInteraction = deltaSec > 3600.0f && 
                                FrontEnd.GUI.ScreenManager.ActiveScreen == FrontEnd.GUI.HomeScreen &&
                                FrontEnd.GUI.HomeScreen.State == GUIEffectState.Shown;
        if (resetInteraction)
        {
            Dbg.Log("Restarting main interaction");
            FrontEnd.GUI.LoadingScreen.Go(new UserAction(() => { LevelLoader.LoadLevel("MainInteraction"); }), FrontEnd.GUI.HomeScreen, true);
        }
    }

    // For the interactive scene, record cat position so we can shift things
    public void SetCatPos(Vector3 _pos)
    {
        m_catPos = _pos;
    }
    private Nullable<Vector3> m_catPos = null;

	// Editor objects is actually resolved on the first late-update. So wait a while before we use this.
	protected IEnumerator DeferredDeleteEditorObjects()
	{
		// Waits one frame so the additive level's objects can be found.
		yield return null;
		
		GameObject dummyCat =  GameObject.FindWithTag("CatDummy");
		if (m_catPos.HasValue && dummyCat != null)
		{
			Vector3 displacement = m_catPos.Value - dummyCat.transform.position;
				
			// Offsets of one unit or less are ignored.
			if (displacement.sqrMagnitude > 1.0f)
			{
				int count = 0;
				string[] taglist = {"Environment", "TheBackdrop", "NoModel"};
				foreach (string tag in taglist)		// Need to keep the 'center' dummy because the marketing animations rely on it.
				{
					var taggedobjects = GameObject.FindGameObjectsWithTag(tag);
					foreach (var obj in taggedobjects)
					{
						obj.transform.position += displacement;
						count++;
					}
				}
			}
		}

		// The dummy is destroyed whether or not anything was shifted.
		if (dummyCat)
			Destroy(dummyCat);
		
		var editobjects = GameObject.FindGameObjectsWithTag("EditorOnly");
		foreach (var obj in editobjects)
		{
			Destroy(obj);
		}

		yield return null;
    }


    static CollarSwitcher s_catCollar = null;                   //! NULL on non-room scenes
    static FurDirtComponent s_catFur = null;                    //! NULL on non-room scenes
    static Nullable<float> s_currentVisualDirt = null;          //! null if need to init to current dirt - because current dirt is jumpy
    static Dictionary<UnlockableItemID, float> s_dirtBrightnessByEnvironment = new Dictionary<UnlockableItemID, float>();      // nice ordering of brightnesses to aid seeing things


    /// <summary>
    /// Every environment the player can be in needs an entry here, or Awake logs an error.
    /// </summary>
    static SceneCommonScript()
    {
        s_dirtBrightnessByEnvironment[UnlockableItemID.Environment_Beach] = 1.0f;
        s_dirtBrightnessByEnvironment[UnlockableItemID.Environment_CherryBlossom] = 1.0f / 3.0f;
        s_dirtBrightnessByEnvironment[UnlockableItemID.Environment_Glacier] = 1.0f;
        s_dirtBrightnessByEnvironment[UnlockableItemID.Environment_Glade] = 1.0f / 3.0f;
        s_dirtBrightnessByEnvironment[UnlockableItemID.Environment_Jungle] = 1.0f / 3.0f;
        s_dirtBrightnessByEnvironment[UnlockableItemID.Environment_MountainLake] = 1.0f / 3.0f;
    }

    //! Static setter for changing the cat
    public static void CatChanged(GameObject _newCat)
    {
        // A null argument falls back to the scene's "Cub". Only the fur is updated here, not the
        // collar.
        GameObject cubInScene = _newCat ?? GameObject.Find("Cub");
        if (cubInScene != null)
        {
            s_catFur = cubInScene.GetComponent<FurDirtComponent>();
        }
        else
        {
            s_catFur = null;
        }
    }
}
