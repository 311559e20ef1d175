namespace GUIEngine
{
	/// What a draw needs: the renderer that collects the frame's sprites.
	public class GUIRenderContext
	{
		private GUIRenderer m_renderer;

		public GUIRenderContext(GUIRenderer _renderer)
		{
			m_renderer = _renderer;
		}

		public GUIRenderer Renderer
		{
			get { return m_renderer; }
		}
	}
}
