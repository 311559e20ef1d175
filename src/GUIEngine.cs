using System;
using System.Xml.Serialization;

namespace GUIEngine
{
// =======================
/// Sort keys for default sorting, positive sort down (further away), negative sort up (closer to front)
public static class GUIDefault
{
	public enum SortKey
	{
		Background = -10,
		Object = 0,
		Image = 10,
		Container = 20,
		Text = 30
	}
}

public enum GUIEffectState
{
    Hidden,
    Inbound,
    Shown,
    Outbound,
}

/// Screen size indices
public enum GUILocation
{
    TopLeft,
    Top,
    TopRight,
    CentreLeft,
    Centre,
    CentreRight,
    BottomLeft,
    Bottom,
    BottomRight,
    /// <summary>
    /// MAX equals the nine real locations, so it can size per-location arrays.
    /// </summary>
    MAX
}

/// Indices for scalable text placement
public enum GUILayer
{
	Bottom,
    /// <summary>
    /// Background shares value zero with Bottom; aliases add no layer slots.
    /// </summary>
    Background = Bottom,
	ImageBackground,
	Image,
	Text,
	ImageSort,
	OverlayImage,
	OverlayText,
    DebugText,
	DefaultImageLayer = Image,
	DefaultTextLayer = Text,
	Top = DebugText,
	/// <summary>
	/// NumLayers follows Top, so it is 8; keep Top on the highest layer or this count breaks.
	/// </summary>
	NumLayers
};

/// Grouping for basic touch results
public enum GUITouchState
{
	NewPress,
	MoveOrHold,
	Release,
	Nothing
};

public enum GUIPageControlType
{
	HorizontalChain =0,			// standard set of 2 or more buttons in a row or column  - has next & previous
	HorizontalRing = 1,			// semi ring with next & previous, on/off from edge
	VerticalChain = 2,			// standard set in column - has up and down
	VerticalRing = 3,			// semi ring with up & down, on/off from edge
};

// Switches to turn off Hangul Japanese / Korean character processing in wrapping etc, 
// a compiler frig because this switch originally affected Text.Image.wordWrap class function which couldn't take a flag
public enum Prohibition  { Off, On }

public enum NoHangulWrap { Off, On }
}
