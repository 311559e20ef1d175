namespace GUIEngine
{
	/// A screen that fades in and out with its transition: its root's alpha follows TransitionPhase.
	public class GUIFadeInOutScreen : GUIScreen
	{
		public GUIFadeInOutScreen(string _name, GUIRectangle _bounds)
			: base(_name, _bounds)
		{
		}

		public override void Draw(GUIRenderContext _context)
		{
			Root.Alpha = TransitionPhase;
			base.Draw(_context);
		}
	}
}
