using UnityEngine;
using MediaUtils;

public partial class PhotoBackground
{
	/* Where to draw the photo so that it fills the screen, turned as its orientation says; false when there is no photo */
	bool CalculatePhotoDrawParameters(out Vector2 _position, out Vector2 _pivot, out Vector2 _scale, out float _rotation)
	{
		if (IsPhotoImageAvailable() == false)
		{
			_position = Vector2.zero;
			_pivot = Vector2.zero;
			_scale = Vector2.one;
			_rotation = 0.0f;
			return false;
		}

		MediaImage image = SystemInformation.PhotoImage;
		float width = image.RenderTexture.width;
		float height = image.RenderTexture.height;

		// A quarter turn each step, clockwise on the screen (top-left origin, y down)
		int quarterTurns = (int)image.Orientation;
		bool sideways = ((quarterTurns & 1) != 0);
		float widthOnScreen = sideways ? height : width;
		float heightOnScreen = sideways ? width : height;

		// Turn about the photo's centre, put it on the screen's centre, and scale it up (keeping its shape) until it covers the screen
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		float fill = Mathf.Max(screenWidth / widthOnScreen, screenHeight / heightOnScreen);

		_pivot = new Vector2(width * 0.5f, height * 0.5f);
		_position = new Vector2(screenWidth * 0.5f, screenHeight * 0.5f);
		_scale = new Vector2(fill, fill);
		_rotation = quarterTurns * Mathf.PI * 0.5f;
		return true;
	}
}
