using UnityEngine;

//this page contains a control
namespace GUIEngine
{
	/// <summary>
	/// A page only adds the GUIContainer constructors; it has no behaviour of its own.
	/// </summary>
	public class GUIPage : GUIContainer
	{
		public GUIPage()
			: base()
		{
		}
		
		public GUIPage(GUIRectangle _bounds)
			: base(_bounds)
		{
		}

	}
}
