using UnityEngine;
using Rendering;
using GameCodeShared;
using GUIEngine;

namespace FrontEnd
{
    class BannerHolder
    {

        public GUILocation m_location;
        public Color m_colour;
        public bool m_useBackground;
        private string m_text;

        //////////////////////////////
        //<summary>
        //Should be a GUIDialog containing the appropriate text.
        //If the requested text to be displayed is not the currently-displayed text, this will be dismissed and
        //replaced by a new one. It can be dismissed early if we request null as the new text.
        //</summary>
        private GUIDialog m_banner;


        ///////////////////////////////////////
        // <summary>
        // Call from Active() to update a banner with text if applicable.
        // </summary>
        //
        // <param name="_layout">
        // The layout to which this banner should be applied.
        // </param>
        //
        // <param name="_newText">
        // The text to apply. Null if the banner is to be removed.
        // </param>
        ///////////////////////////////////////
        public void UpdateInLayout(GUIEngine.GUILayout _layout, string _newText)
        {
            // When a banner exists and the text changes, this flag sets both flags below, so the
            // old dialog is killed and a new one built. The same text again changes nothing.
            bool isBannerRequiredAndExisting = (m_banner != null) && (_newText != null) && (m_text != _newText);
            bool isBannerExistingButNotRequired = ((m_banner != null) && (_newText == null)) || isBannerRequiredAndExisting;
            bool isBannerRequiredButNotExisting = ((m_banner == null) && (_newText != null)) || isBannerRequiredAndExisting;

            // Removal must run before creation. On replacement, the old banner is killed and
            // m_text cleared before the new text is stored.
            if (isBannerExistingButNotRequired)
            {
                m_banner.Die();
                m_banner = null;
                m_text = null;
            }
            if (isBannerRequiredButNotExisting)
            {
                m_text = _newText;
                m_banner = new GUIDialog();
		
                m_banner.Colour = m_colour;
                // Caps the text at 60% of screen width; a 1280-wide GUI gives 768.
                m_banner.MaxTextWidth = 0.6f * GUI.Bounds.Width;
                m_banner.TextPadding = new Vector2(64, 16);
                GUIEngine.GUIText text = new GUIEngine.GUIText(GUIFonts.Large, m_text);
                m_banner.Legend = text;

                if (m_useBackground)
                {
                    m_banner.Background = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
                }

                _layout.Add(m_banner, m_location);
            }
            
        }
    
    }
}
