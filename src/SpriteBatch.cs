/*
 * Collects sprite and text draw requests between Begin and End into a list of Sprite records. End
 * then optionally sorts the list and passes it to the SpriteBatchImpl found by this batch's id,
 * which turns it into meshes and text meshes. Every Draw and DrawString overload fills a Sprite,
 * defaults whatever it does not take and appends it through AddSprite. The font scale settings are
 * static, so all batches and the text measuring and rendering code share them.
 */
using UnityEngine;
using System; 
using System.Collections;
using System.Collections.Generic;
using Brarato;
using Sprite = Brarato.Sprite;

/**
 * XNA SpriteBatch implementation in Unity
 */

/*
 * SpriteBatch
* manages a SpriteBatchImpl which represents a list of sprites that are populated between
* Begin() and End()
 */
//crude version, we don't support orientations for now
[ExecuteInEditMode]
public class SpriteBatch
{
	/// <summary>
	/// When a sprite's font equals one of the dummy fonts, measuring and text rendering use
	/// s_substituteFont instead, scaled by s_scaleFont1 or s_scaleFont2.
	/// </summary>
	public static Font s_substituteFont;
	public static Font s_dummyFont1, s_dummyFont2;

	protected MeshFilter m_meshFilter;
	protected MeshRenderer m_meshRenderer;
	protected Mesh m_mesh;
	
	SpriteSortMode m_spriteSortMode;
	float m_depth;
    int m_id;
	static int s_id;

	Matrix4x4 m_oldMatrix;
	Color m_oldColor;
	Font m_oldFont;

	bool m_alphaBlendEnable = true;
	
	internal delegate int SpriteComparison(Sprite _a, Sprite _b);
	
	internal struct SpriteComparer : IComparer<Sprite> 
	{			
		public SpriteComparison CompareFn;
		public SpriteComparer(SpriteComparison _fn)
		{
			CompareFn = _fn;
		}
		
		public int Compare(Sprite _a, Sprite _b)
		{
			return CompareFn (_a, _b);
		}
	};
	
	/// <summary>
	/// End indexes this array by (int)SpriteSortMode. The entries sort by ascending layer,
	/// descending layer and texture order, so they must stay in the enum's value order.
	/// </summary>
	internal SpriteComparer[] m_comparers = new SpriteComparer[3]{
		new SpriteComparer ((_a, _b) => _a.m_layer.CompareTo(_b.m_layer)),
		new SpriteComparer ((_a, _b) => _b.m_layer.CompareTo(_a.m_layer)),
		new SpriteComparer ((_a, _b) => _a.OrderByTexture(_b))
	};
	
	protected Vector3[] m_effectScales = new Vector3[] {
		Vector3.one, new Vector3 (-1f, 1f, 1f), new Vector3 (1f, -1f, 1f), new Vector3 (-1f, -1f, 1f)
	};
	protected Vector3[] m_effectOffsets = new Vector3[] {
		Vector3.zero, new Vector3 (1f, 0f, 0f), new Vector3 (0f, 1f, 0f), new Vector3 (1f, 1f, 0f)
	};
	
	internal List<Sprite> m_sprites = new List<Sprite> ();
	
	public SpriteBatch()
	{
		// Each constructor bumps the static counter, so batches get ids 1, 2, 3 in creation order.
		// SpriteBatchImpl.Get names its object from the id and uses layer s_spriteBatchLayer minus
		// the id, which is 30 for id 1 with the default 31.
		m_id = s_id = s_id + 1;
		m_depth = 8f;
	}
	
	public SpriteBatch(float _cameraDepth)
	{
		m_id = s_id = s_id + 1;
		m_depth = _cameraDepth;
	}

	/// <summary>
	/// These are extra multipliers on top of s_fontScale for text drawn with the first or second
	/// dummy font.
	/// </summary>
	public static float s_scaleFont1 = 1f;
	public static float s_scaleFont2 = 1f;
	internal static float s_fontScale = 1f;
	
	public void Begin()
	{
		Begin (SpriteSortMode.Deferred);
	}
	
	public void Begin(SpriteSortMode _mode)
	{
		m_sprites.Clear();
		m_spriteSortMode = _mode;
	}
	
	public void Draw (Texture _tex, Rectangle _dest, Color _c)
	{
		Draw (_tex, _dest, null, _c);
	}
	
	public void Draw (Texture _tex, Rectangle _dest, Nullable<Rectangle> _src, Color _c)
	{
		Rectangle rect = GetSourceRectangle(_src, _tex);
		// The scale maps the source rectangle onto the destination; a 32x32 source drawn into a
		// 64x32 destination gives scale (2, 1).
		Draw (_tex, new Vector2 (_dest.X, _dest.Y), rect, _c, 0f, Vector2.zero, new Vector2 ((float)_dest.Width / (float)rect.Width, (float)_dest.Height / (float)rect.Height), SpriteEffects.None, 0f);
	}
	
	public void Draw (Texture _tex, Rectangle _dest, Nullable<Rectangle> _src, Color _c, float _rotation, Vector2 _origin, SpriteEffects _effects, float _layerDepth)
	{
		Rectangle rect = GetSourceRectangle(_src, _tex);
		Draw (_tex, new Vector2 (_dest.X, _dest.Y), rect, _c, _rotation, _origin, new Vector2 ((float)_dest.Width / (float)rect.Width, (float)_dest.Height / (float)rect.Height), _effects, _layerDepth);
	}
	
	public void Draw (Texture _tex, Vector2 _pos, Color _c) 
	{
		// m_alpha snapshots the current alpha-blend flag, so SetAlphaBlendEnable only affects
		// sprites drawn after it.
		AddSprite (new Sprite ()
		{
			m_texture = _tex,
			m_pos = _pos,
			m_c = _c,
			m_origin = Vector2.zero,
			m_scale = Vector2.one,
			m_source = GetSourceRectangle(null, _tex),
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void Draw (Texture _tex, Vector2 _pos, Nullable<Rectangle> _source, Color _c)
	{
		AddSprite (new Sprite ()
		{
			m_texture = _tex,
			m_pos = _pos,
			m_source = GetSourceRectangle(_source, _tex),
			m_c = _c,
			m_origin = Vector2.zero,
			m_scale = Vector2.one,
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void Draw (Texture _tex, Vector2 _pos, Nullable<Rectangle> _source, Color _c, float _rot, Vector2 _origin, float _scale, SpriteEffects _effects, float _layer)
	{
		AddSprite (new Sprite ()
		           {
			m_texture = _tex,
			m_pos = _pos,
			m_source = GetSourceRectangle(_source, _tex),
			m_c = _c,
			m_rot = _rot,
			m_origin = _origin,
			m_scale = new Vector2(_scale, _scale),
			m_effects = _effects,
			m_layer = _layer,
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void Draw (Texture _tex, Vector2 _pos, Nullable<Rectangle> _source, Color _c, float _rot, Vector2 _origin, Vector2 _scale, SpriteEffects _effects, float _layer)
	{
		AddSprite (new Sprite ()
		           {
			m_texture = _tex,
			m_pos = _pos,
			m_source = GetSourceRectangle(_source, _tex),
			m_c = _c,
			m_rot = _rot,
			m_origin = _origin,
			m_scale = _scale,
			m_effects = _effects,
			m_layer = _layer,
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void DrawString (Font _font, string _string, Vector2 _pos, Color _c)
	{
		// The source rectangle is the measured text size rounded up, and SpriteBatchImpl uses it
		// as the quad size. No texture is set for text sprites.
		AddSprite (new Sprite ()
		           {
			m_text = _string,
			m_font = _font,
			m_pos = _pos,
			m_source = GetSourceRectangle(_font, _string),
			m_c = _c,
			m_origin = Vector2.zero,
			m_scale = Vector2.one,
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void DrawString (Font _font, string _string, Vector2 _pos, Color _c, float _rot, Vector2 _origin, Vector2 _scale, SpriteEffects _effects, float _layer)
	{
		AddSprite (new Sprite ()
		           {
			m_text = _string,
			m_font = _font,
			m_pos = _pos,
			m_source = GetSourceRectangle(_font, _string),
			m_c = _c,
			m_rot = _rot,
			m_origin = _origin,
			m_scale = _scale,
			m_effects = _effects,
			m_layer = _layer,
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void DrawString (Font _font, string _string, Vector2 _pos, Color _c, float _rot, Vector2 _origin, float _scale, SpriteEffects _effects, float _layer)
	{
		AddSprite (new Sprite ()
		           {
			m_text = _string,
			m_font = _font,
			m_pos = _pos,
			m_source = GetSourceRectangle(_font, _string),
			m_c = _c,
			m_rot = _rot,
			m_origin = _origin,
			m_scale = new Vector2(_scale, _scale),
			m_effects = _effects,
			m_layer = _layer,
			m_alpha = m_alphaBlendEnable,
		});
	}
	
	public void SetAlphaBlendEnable(bool _enable)
	{
		m_alphaBlendEnable = _enable;
	}
	
	public void End()
	{
		// Immediate mode skips both the sort and the hand-off, while Deferred keeps submission
		// order. In every mode the list is cleared afterwards, ready for the next Begin.
		if (m_spriteSortMode != SpriteSortMode.Immediate)
		{
			if (m_spriteSortMode != SpriteSortMode.Deferred)
			{
				// List.Sort is not stable, so sprites with equal keys may change order.
				m_sprites.Sort (m_comparers[(int)m_spriteSortMode]);
			}

            // Get creates the impl object and its camera on first use, and the depth only takes
            // effect then.
            SpriteBatchImpl.Get(m_id, m_depth).UpdateMesh(m_sprites);
		}

		m_sprites.Clear();
	}
	
	
	public static float FontScale
	{
		get
		{
			return s_fontScale;
		}
		set
		{
			s_fontScale = value;
		}
	}
	
	protected static Rectangle GetSourceRectangle(Nullable<Rectangle> _rect, Texture _m)
	{
		// Without a rectangle the whole texture is used; a 128x64 texture gives X=0, Y=0,
		// Width=128, Height=64.
		return  _rect == null ? new Rectangle () { Width = _m.width, Height = _m.height } : _rect.Value;
	}
	protected static Rectangle GetSourceRectangle(Font _font, string _string)
	{
		Vector2 s = _font.MeasureString(_string);
		// Rounding up turns a measured 12.3 by 15.0 into 13 by 15.
		return new Rectangle () { Width = (int)Mathf.Ceil(s.x), Height = (int)Mathf.Ceil(s.y) };
	}
	
	internal void AddSprite(Sprite _s)
	{
		m_sprites.Add (_s);
	}
	
}
