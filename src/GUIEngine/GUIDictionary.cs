namespace GUIEngine
{
	/// Looks up the localised strings of the current language.
	public class GUIDictionary
	{
		public GUIDictionary()
		{
		}

		/// The string for _id, or _id itself when there is none.
		public string LookUp(string _id)
		{
			string text;
			if (!LocalisedText.Lookup(_id, out text) || text == null)
			{
				text = _id;
			}
			return text;
		}
	}
}
