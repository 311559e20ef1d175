namespace GUIEngine
{
	/// What an update needs: the frame's length in seconds.
	public class GUIUpdateContext
	{
		public float FrameTime;

		public GUIUpdateContext()
		{
		}
	}
}
