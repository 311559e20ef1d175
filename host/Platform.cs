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
        public string mDisplayLanguage = "en";
        public string mRegionFormat = "US";
        public bool mUseMetric;
        public bool mCameraAvailable = true;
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
        /// <summary>The picture file a shot or a pick from the album returns (--picture).</summary>
        public string PictureFile;
        /// <summary>Where saved photos go: the photo album.</summary>
        public string AlbumFolder;
        bool m_complete, m_valid;

        public void ShowCamera() { Take("camera"); }
        public void ShowPhotoPicker() { Take("album"); }
        public void ResetCamera() { m_complete = m_valid = false; }
        public bool IsPhotoTaskComplete() { return m_complete; }
        public bool IsPhotoDataValid() { return m_valid; }

        /// <summary>The bytes of the picture file the last shot or pick returned; null when it returned none.
        /// Handing the picture over ends the task, as the game resets the camera only when it gets none.</summary>
        public byte[] GetPhotoData()
        {
            m_complete = false;
            return m_valid ? File.ReadAllBytes(PictureFile) : null;
        }

        /// <summary>Saves a photo (PNG bytes) into the album as a new numbered file.</summary>
        public void SavePhoto(byte[] png)
        {
            Directory.CreateDirectory(AlbumFolder);
            string file;
            int n = 1;
            while (File.Exists(file = Path.Combine(AlbumFolder, "photo" + n.ToString("D3") + ".png"))) n++;
            File.WriteAllBytes(file, png);
            Player.Log("[album] saved " + file + " (" + png.Length + " bytes)");
        }

        void Take(string what)
        {
            m_complete = true;
            m_valid = PictureFile != null && File.Exists(PictureFile);
            Player.Log("[" + what + "] " + (m_valid ? PictureFile : "no picture"));
        }
    }
}
