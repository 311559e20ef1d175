/*
 * A popup screen with 0.25-second transitions and a confirm sound on entry, whose content and back
 * button are discarded after each exit so it can be filled again.
 */
using GUIEngine;
using UnityEngine;

namespace FrontEnd
{
    public class StandardPopup : FrontEndScreen
    {         
        public StandardPopup(string _name) : base(_name) {}

        public override void Init()
        {
            InboundDuration = 0.25f;
            OutboundDuration = 0.25f;

            base.Init();
        }

        public override void OnInboundBegin()
        {
            GUI.PlayOneShot(GUISounds.Confirm);

            base.OnInboundBegin();
        }

        public override void OnOutboundEnd()
        {
            Clear();
            BackButton = null;

            base.OnOutboundEnd();
        }

        public override void Draw(GUIRenderContext _context)
        {
            // The black backdrop is scaled by the transition phase times 0.7, so a phase of 0.5
            // gives a factor of 0.35.
            GUI.Renderer.DrawScreenQuad(GUIColour.Black * TransitionPhase * 0.7f, GUILayer.Bottom);
            base.Draw(_context);
        }
    }
}
