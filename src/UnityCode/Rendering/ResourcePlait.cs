/*
 * Provides typed lookups over GameController.ResManager.GetItem. Each class asks for one type key
 * and a name, casts the result with as, and logs the name when nothing came back.
 */
using System;
using UnityEngine;

using Resource;
using GameCodeShared;

namespace Rendering
{
    class ResTexture2D
    {
        public static Texture2D Get(string _name) {
            return Get(_name, false);
        }

        public static Texture2D Get(string _name, bool _suppressErrors)
        {
            UnityEngine.Object o = GameController.ResManager.GetItem("Texture2D", _name, _suppressErrors);
            if (o != null)
                return o as Texture2D;

            // Suppression silences both GetItem's errors and this log.
            if (!_suppressErrors)
            {
                Dbg.Log("Texture2D was not loaded:" + _name);
            }
            return null;
        }
    }
}

namespace UnityEngine
{
    class ResSoundEffectClip
    {
        /// <summary>
        /// These lookups call the two-argument GetItem, so errors are never suppressed.
        /// </summary>
        public static AudioClip Get(string _name)
        {
            UnityEngine.Object o = GameController.ResManager.GetItem("SoundEffectClip", _name);
            if (o != null)
                return o as AudioClip;

            global::Dbg.Log("SFX AudioClip was not loaded:" + _name);
            return null;
        }
    }

    class ResMusicClip
    {
        public static AudioClip Get(string _name)
        {
            UnityEngine.Object o = GameController.ResManager.GetItem("MusicClip", _name);
            if (o != null)
                return o as AudioClip;

            global::Dbg.Log("Music AudioClip was not loaded:" + _name);
            return null;
        }
    }

    class ResSpriteFont
    {
        public static Font Get(string _name)
        {
            UnityEngine.Object o = GameController.ResManager.GetItem("SpriteFont", _name);
            if (o != null)
                return o as Font;

            global::Dbg.Log("SpriteFont was not loaded:" + _name);
            return null;
        }
    }
}
