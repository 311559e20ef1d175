/*
 * Holds one help screen's localisation key for the heading and its ordered list of entries;
 * GenericHelp shows the list and GenericHelpDetail shows one entry.
 */
using UnityEngine;
using System.Collections.Generic;
using GUIEngine;

namespace FrontEnd
{
    public class GenericHelpData
    {
	    public struct HelpEntry
	    {
            /// <summary>
            /// Title and detail are localised at construction, while the image names stay as
            /// texture resource keys.
            /// </summary>
            public HelpEntry(string _title, string _detail, string _image, string _detailImage)
            {
                Title = GUI.Local(_title);
                Detail = GUI.Local(_detail);
                Image = _image;
                DetailImage = _detailImage;
            }
            public string       Title;
            public string       Image;
		    public string       Detail;
            public string       DetailImage;
	    };
	    public string           Heading;
	    public List<HelpEntry>  HelpItems;

        public GenericHelpData(string _heading)
	    {
		    HelpItems    = new List<HelpEntry>();
		    Heading  = _heading;
	    }
    }
}
