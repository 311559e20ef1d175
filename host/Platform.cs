// The platform stand-ins the game reaches through Android Java calls
// (AndroidJavaClass("com.unity3d.player.TrueColorActivity")): the save folder, the app store,
// which never completes a purchase, and the camera, which hands back a picture file the host names.
using System.Collections.Generic;
using System.IO;
using UnityStandIn;

namespace Host
{
    /// <summary>Stands for com.unity3d.player.TrueColorActivity: its public fields are the Java statics.</summary>
    public sealed class Activity
    {
        public string mSaveDir;
        public bool mGameShouldPause;
        public MarketPlugin mMarketPlugin = new MarketPlugin();
        public CameraPlugin mCameraPlugin = new CameraPlugin();
    }

    /// <summary>The app store: a link is recorded, nothing is ever bought.</summary>
    public sealed class MarketPlugin
    {
        public readonly List<string> Links = new List<string>();
        public void LaunchMarketLink(string url)
        {
            Links.Add(url);
            Player.Log("[market] " + url + " (no purchase)");
        }
    }

    /// <summary>The camera and photo album: a shot returns the picture file that the host names.</summary>
    public sealed class CameraPlugin
    {
        public string PictureFile;
        bool m_complete, m_valid;

        public void ShowCamera() { Take("camera"); }
        public void ShowPhotoPicker() { Take("album"); }
        public void ResetCamera() { m_complete = m_valid = false; }
        public bool IsPhotoTaskComplete() { return m_complete; }
        public bool IsPhotoDataValid() { return m_valid; }

        void Take(string what)
        {
            m_complete = true;
            m_valid = PictureFile != null && File.Exists(PictureFile);
            Player.Log("[" + what + "] " + (m_valid ? PictureFile : "no picture"));
        }
    }
}
