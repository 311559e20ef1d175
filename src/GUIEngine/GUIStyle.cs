namespace GUIEngine
{
	/// The application's GUI style. The game only creates one; the look lives in GUIFonts and GUIDefaultStyle.
	public class GUIStyle
	{
		public GUIStyle()
		{
		}
	}
}
