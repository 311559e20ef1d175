/*
 * Bundles the draw parameters of one sprite, including texture, text, font, placement, colour and
 * layer, and gives a comparison that puts sprites sharing a texture or font next to each other.
 */
using System;

namespace Brarato
{
    using UnityEngine;

    struct Sprite
    {
        public Texture m_texture;
        public String m_text;
        public Font m_font;
        public Vector2 m_pos;
        public Color m_c;
        public float m_rot;
        public Vector2 m_origin;
        public Vector2 m_scale;
        public Rectangle m_source;
        public SpriteEffects m_effects;
        public float m_layer;
      	public bool m_alpha;

        /// <summary>
        /// Untextured sprites sort before textured ones; among untextured sprites, those without a
        /// font come first and the rest compare by font instance ID, while textured sprites compare
        /// by texture instance ID.
        /// </summary>
        public int OrderByTexture(Sprite _other)
        {
            int ret = 0;
            if (m_texture == null)
            {
                if (_other.m_texture != null)
                    ret = -1;
                else if (m_font == null)
                    ret = (_other.m_font == null) ? 0 : -1;
                else if (_other.m_font == null)
                    ret = 1;
                else
                    ret = m_font.GetInstanceID().CompareTo(_other.m_font.GetInstanceID());
            }
            else if (_other.m_texture == null)
                ret = 1;
            else
                ret = m_texture.GetInstanceID().CompareTo(_other.m_texture.GetInstanceID());
            return ret;
        }
  }
}
