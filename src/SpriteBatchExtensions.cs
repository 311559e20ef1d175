using UnityEngine;

public static class SpriteBatchExtensions {

    /// <summary>
    /// Shared by every call; each branch sets its font before CalcSize.
    /// </summary>
    static GUIStyle s_guiStyle = new GUIStyle();

	/*
	 * Font.MeasureString uses a GUIStyle to evaluate the display size of an arbitrary string.
	 * GUIStyle.CalcSize uses a GUIContent to find the size of a string for a given font.
	 */
    public static Vector2 MeasureString(this Font _font, string _string)
    {
		// Dummy fonts are measured with the substitute font, then scaled by their own factor
		// besides s_fontScale.
		if (_font == SpriteBatch.s_dummyFont1)
		{
			s_guiStyle.font = SpriteBatch.s_substituteFont;
			return s_guiStyle.CalcSize(new GUIContent (_string)) * SpriteBatch.s_fontScale * SpriteBatch.s_scaleFont1;
		}
		else if (_font == SpriteBatch.s_dummyFont2)
		{
            s_guiStyle.font = SpriteBatch.s_substituteFont;
			return s_guiStyle.CalcSize(new GUIContent (_string)) * SpriteBatch.s_fontScale * SpriteBatch.s_scaleFont2;
		}
        s_guiStyle.font = _font;
		return s_guiStyle.CalcSize(new GUIContent (_string)) * SpriteBatch.s_fontScale;
    }
}
