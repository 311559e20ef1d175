namespace GUIEngine
{
	/// Debug switches.
	public static class GUIDebug
	{
		/// Back, pause and help buttons are made invisible and untouchable (the back key still works).
		public static bool HideBackButton = false;
	}
}
