/*
 * Loads scenes through one persistent LevelLoader object created on first use. LoadLevel starts a
 * coroutine that pauses the game and begins an animated load screen, then either loads
 * asynchronously while tracking progress or, for the level named "Adoption", waits 60 frames and
 * loads synchronously. A request made while a load is running is ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelLoader : MonoBehaviour
{
    static GameObject s_thisObj;
    bool isLoading=false;
    float loadProgress;
    string levelToLoad;
    int nFrames;

    public static LevelLoader Get()
    {
        // The object is marked to survive scene changes, so the loader and its coroutine continue
        // through the load.
        if(s_thisObj == null)
        {
            s_thisObj = new GameObject();
            s_thisObj.AddComponent<LevelLoader>();
            GameObject.DontDestroyOnLoad(s_thisObj);
        }
        return s_thisObj.GetComponent<LevelLoader>();
    }

    public static void LoadLevel(string _name)
    {
        Get().StartLoading(_name);
    }

    void StartLoading(string _name)
    {
        if(isLoading)
        {
            return;
        }
        levelToLoad = _name;
        StartCoroutine(LoadLevelProcess());
    }

    public IEnumerator LoadLevelProcess()
    {
        AsyncOperation ao = null;
        bool loadSynchronously = levelToLoad == "Adoption";
        if (!loadSynchronously)
        {
            ao = Application.LoadLevelAsync(levelToLoad);
        }
        isLoading = true;
        nFrames = 0;
        GameCodeShared.GameController.Paused = true;
        FrontEnd.GUI.BeginAnimatedLoad();
        // In the synchronous case the loop yields a frame at a time until nFrames reaches 60, then
        // loads and leaves.
        while (loadSynchronously || !ao.isDone)
        {
            if(loadSynchronously)
            {
                if(nFrames == 60)
                {
                    Application.LoadLevel(levelToLoad);
                    break;
                }
            }
            else
            {
                loadProgress = ao.progress;
            }
            nFrames++;
            yield return 0;
        }
        isLoading = false;
        GameCodeShared.GameController.Paused = false;
        FrontEnd.GUI.EndAnimatedLoad();
        yield break;
    }
}
