/*
 * A screen with no content of its own beyond what the base builds: it allows GUI additions,
 * unpauses the GUI while coming in, and pauses it again as it starts to leave.
 */
using GUIEngine;
using UnityEngine;
using Rendering;

namespace FrontEnd
{
    public class HomeAdopt : FrontEndScreen
    {
        // Constructors

        public HomeAdopt(string _name)
            : base(_name)
        {
        }

        // Methods

        public override void Init()
        {
            AllowGUIAdd = true;

            base.Init();
        }

        public override void OnInboundBegin()
        {
            GUI.Pause(false);
            base.OnInboundBegin();
        }

        public override void OnOutboundBegin()
        {
            GUI.Pause(true);
            base.OnOutboundBegin();
        }
    }
}
