/*
 * A save-games screen whose only added content is a back button at the top left, inset
 * horizontally by the default border.
 */
using GUIEngine;
using UnityEngine;

namespace FrontEnd
{
    public class SaveGames : FrontEndScreen
    {
        public SaveGames(string _name) : base(_name) {}

        public override void Init()
        {
            BackButton = new GUIButtonToUnshowScreen();
            Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

            base.Init();
        }
    }
}
