using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Photo-cat, played from the start with a camera (a later start first asks about location services
    // once): the camera from the inventory and the photo challenges. The camera and the album return a
    // 64x48 picture.
    public class PhotoCatTests
    {
        /// <summary>
        /// Each run writes a new 64x48 PNG and passes it as --picture. The camera and the album
        /// both return this image.
        /// </summary>
        static string Run(string save, int frames, params string[] events)
        {
            string picture = Path.GetTempFileName();
            File.WriteAllBytes(picture, new Texture2D(64, 48).EncodeToPNG());
            return Start.Play(save, frames, events, "--picture", picture);
        }


        /// <summary>
        /// With a camera, the later start asks about location services. The tick answers that
        /// question before Play; Start.ToHome taps the intro instead.
        /// </summary>
        static readonly string[] s_toHome = { "200 tap \"GUI_icon_tick\"", "260 tap \"GUI_Play\"" };

        [Fact]
        public void APhotoChallengeScoresTheDistanceFromWhereTheHomePhotoWasTaken()
        {
            // the home photo at the start's position; then 0.003 degrees north (333 m, 999 feet), where
            // Save before a picture is taken does nothing, and the neighbourhood photo scores gold
            string save = Start.AdoptedCat();
            string output = Run(save, 1170, s_toHome.Concat(new[] {
                "340 tap \"GUI_ChallengesIcon\"", "380 tap \"Photo cat home\"", "430 tap \"GUI_icon_tick\"",
                "520 tap \"Take new picture\"", "620 tap \"GUI_SaveToDisk\"", "700 show", "710 tap \"GUI_icon_tick\"",
                "760 location 47.643 -122.13", "800 tap \"GUI_ChallengesIcon\"", "840 tap 240 554", "880 tap \"GUI_icon_tick\"",
                "970 key Escape", "980 tap \"GUI_SaveToDisk\"", "1010 tap \"GUI_Pause\"", "1040 tap \"Take new picture\"",
                "1080 show", "1090 tap \"GUI_SaveToDisk\"", "1170 show" }).ToArray());
            Assert.Contains("screen \"Challenges\"", Start.Screen(output, 700));
            Assert.Contains("text \"Photo cat home\"", Start.Screen(output, 700));
            Assert.Contains("999 feet\" (", Start.Screen(output, 1080));   // the banner: the distance from home
            string result = Start.Screen(output, 1170);
            Assert.Contains("text \"Photo cat neighbourhood\"", result);
            Assert.Contains("text \" 999 feet\"", result);
            Assert.Contains("text \"You won gold!\"", result);
            // Two photos: the home one and the neighbourhood one. The Save at frame 980 came
            // before any picture was taken, so it added none.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(save, "album")).Length);
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void ThePictureFromTheAlbumFillsTheBackTurnsAndASavedPhotoIsAPngInTheAlbum()
        {
            string save = Start.AdoptedCat();
            string output = Run(save, 680, s_toHome.Concat(new[] {
                "340 tap \"GUI_InventoryIcon\"", "380 tap \"Camera\"", "460 tap \"Select photo from album\"", "500 show",
                "510 tap \"GUI_Pause\"", "540 tap \"Rotate picture\"", "580 show", "590 tap \"GUI_SaveToDisk\"", "605 show", "680 show" }).ToArray());

            // the picture covers the screen, kept in shape and turned about its centre (one texture: it is processed once)
            string picture = "image " + Path.Combine(save, "shown", "picture1.png");
            Assert.StartsWith("== frame 500: level PhotoCat, screen \"PhotoCat\"", Start.Screen(output, 500));
            // The 64x48 picture is scaled to cover 960x640. The width becomes 960 and the height
            // 960 * 48 / 64 = 720, centred at y (640 - 720) / 2 = -40.
            Assert.Contains(picture + " (0,-40 960x720)", Start.Screen(output, 500));
            // Turned, the picture is 48x64. Scaled to width 960 it is 1280 high, centred at y (640
            // - 1280) / 2 = -320.
            Assert.Contains(picture + " (0,-320 960x1280)", Start.Screen(output, 580));
            Assert.Contains("text \"Saving to media library\"", Start.Screen(output, 605));
            Assert.Contains("image GUI_SaveToDisk", Start.Screen(output, 680));

            string[] photos = Directory.GetFiles(Path.Combine(save, "album"));
            Assert.Single(photos);
            byte[] png = File.ReadAllBytes(photos[0]);
            // The eight-byte PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, png.Take(8));
            // Bytes 16 to 23 are the big-endian IHDR width and height: 0x03C0 = 960 and 0x0280 =
            // 640.
            Assert.Equal(new byte[] { 0, 0, 3, 192, 0, 0, 2, 128 }, png.Skip(16).Take(8));   // 960 x 640, the screen
            Assert.Contains("0 exceptions", output);
        }
    }
}
