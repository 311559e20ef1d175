/*
 * Image rotation steps of 90 degrees and image source choices.
 */
namespace MediaUtils
{
public enum ImageOrientation
{
	OR_None = 0,
	OR_90Degrees = 1,
	OR_180Degrees = 2,
	OR_270Degrees = 3,
	OR_Max
};

public enum ImageSelectionType
{
	IST_Camera = 0,
	IST_PhotoAlbum = 1,
	IST_Max
}
}
