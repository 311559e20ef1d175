using UnityEngine;
using GUIEngine;

namespace FrontEnd
{
    /// <summary>
    /// UI button for launching games, with an optional text legend.
    /// </summary>
    public class LaunchButton : StandardButton
    {
        public LaunchButton( 
		    Vector2 _size,
			GUIImage _background, 
			GUIImage _highlight,
			GUIImage _icon,
			GUIText _legend
		) : base(
            _size,
            _background, 
            _highlight,
            _icon
        )
        {
            // Padding is zeroed whether or not a legend is supplied.
            this.TextPadding = Vector2.zero;
            //  Sets the Legend if one is given 
            if(_legend != null)
            {
                // A null legend leaves Legend as the base constructor set it.
                this.Legend = _legend;
            }
        }
    }
}
