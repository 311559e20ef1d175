/*
 * Shows a single centred ratings image and a back button, both built once in Init. The image is
 * fitted within 80% of the root width and a capped height.
 */
namespace FrontEnd
{
    using UnityEngine;
    using GUIEngine;
    using Rendering;
    using GameCodeShared;

    public class About_ko : FrontEndScreen
    {
        public About_ko(string _name)
            : base(_name)
        {
        }


        public override void Init()
        {
            this.BuildAboutInfo();

            this.BackButton = new GUIButtonToUnshowScreen();
            this.Root.Layout.Add(this.BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

            base.Init();
        }


        private void BuildAboutInfo()
        {
            float screenWidth = this.Root.Size.x;
            float maxWidth = screenWidth * 0.8f;
            // Height is scaled against a 480-unit reference: a root 480 or taller gives 372, and a
            // 320-tall root gives 320 * 372 / 480 = 248.
            float maxHeight = Mathf.Min(this.Root.Size.y, 480f) * 372f / 480f;

            GUIImage ratings = new GUIImage(ResTexture2D.Get("KoreanRatings"));
            ratings.AFit(maxWidth, maxHeight, 1.6935484f);
            this.Root.Layout.Add(ratings, GUILocation.Centre);
        }
    }
}
