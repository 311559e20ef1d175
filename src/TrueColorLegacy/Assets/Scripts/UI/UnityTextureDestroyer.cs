using System.Collections.Generic;
using UnityEngine;

namespace MediaUtils
{
	// Destroys textures some frames after they were handed over, so that one still being drawn
	// this frame is not destroyed under the renderer.
	public static class UnityTextureDestroyer
	{
		private class PendingTexture
		{
			public Texture m_texture;
			public int m_framesLeft;
		}

		private static List<PendingTexture> s_pending = new List<PendingTexture>();

		public static void Destroy(Texture _texture, int _frames)
		{
			if (_texture != null)
			{
				PendingTexture pending = new PendingTexture();
				pending.m_texture = _texture;
				pending.m_framesLeft = _frames;
				s_pending.Add(pending);
			}
		}

		public static void Update()
		{
			for (int i = s_pending.Count - 1; i >= 0; --i)
			{
				if (--s_pending[i].m_framesLeft <= 0)
				{
					Object.Destroy(s_pending[i].m_texture);
					s_pending.RemoveAt(i);
				}
			}
		}
	}
}
