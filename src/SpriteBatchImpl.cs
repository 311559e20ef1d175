using UnityEngine;
using System;
using System.Collections.Generic;
using Brarato;
using Sprite = Brarato.Sprite;

/*
 * SpriteBatchImpl splits and nests sprite batches according to texture and text
 * draw calls and draws them to one camera using Unity's Graphics.DrawMesh() method.
 * 
 * Responsibilities are split into three levels of nested classes.
 * 
 * SpriteBatchImpl
** Splits a sprite batch into alternating batches of
 *     I) arbitrary text and
 *     II) arbitrary sprites using a single texture
 *     
 *     and prepares them to be displayed using the Unity engine.
** This splitting is necessary becaues the interface of Unity's GUI.Label differs from
 *     XNA's SpriteBatch.DrawString,
 *     necessitating a substitute TextMesh that can be managed alongside the mesh objects
 *     used to represent sprite batches.
 *     
 *     There is one SpriteBatchImpl per SpriteBatch: SpriteBatch.End() looks it up by id
 *     and hands it the sprites. Upon drawing, it walks through the batch, drawing each
 *     section of the batch in turn.
 *     
 *  
 *     
 * TextMeshImpl
** Manages a single text mesh. These are pooled by the SpriteBatchImpl.
 * 
 * 
 * MaterialSource
** Manages Materials. New materials must be created each time a distinct texture or text
 *     is used, so a Material producing factory is useful.
 *     
 */

[ExecuteInEditMode]
public class SpriteBatchImpl : MonoBehaviour
{
    public Camera m_camera;

    /// <summary>
    /// Indexed by (int)m_effects in SetSprites. A -1 component negates that texture axis.
    /// </summary>
    private static Vector2[] s_uvEffects = new Vector2[]
    {
        new Vector2(1f, 1f),
        new Vector2(-1f, 1f),
        new Vector2(1f, -1f),
        new Vector2(-1f, -1f)
    };

    // materials are shared to cut down on asset consumption
    class MaterialSource
    {
        readonly public Material Prototype;

        List<Material> m_used = new List<Material>();
        List<Material> m_free = new List<Material>();

        public MaterialSource(Material _m)
        {
            Prototype = _m;
        }

        /// <summary>
        /// Materials handed out earlier go back to the free list without being destroyed, so later
        /// GetInstance calls reuse them.
        /// </summary>
        public void Reset()
        {
            m_free.AddRange (m_used);
            m_used.Clear();
        }


        /// <summary>
        /// Each returned material gets its own TRS matrix, because every text mesh is placed by its
        /// material rather than by its transform.
        /// </summary>
        public Material GetInstance(ref Matrix4x4 _TRS)
        {
            if (m_free.Count == 0)
            {
                Material m = new Material (Prototype);
                m.CopyPropertiesFromMaterial (Prototype);
                m_free.Add(m);
            }

            Material x = m_free[0];
            m_free.RemoveAt(0);
            x.SetMatrix("TRS", _TRS);
            m_used.Add(x);

            return x;
        }

        public Material GetInstance()
        {
            if (m_free.Count == 0)
            {
                Material m = new Material (Prototype);
                m.CopyPropertiesFromMaterial (Prototype);
                m_free.Add(m);
            }

            Material x = m_free[0];
            m_free.RemoveAt(0);
            m_used.Add(x);

            return x;
        }
        
        public void Dispose()
        {
            Reset();

            foreach (Material m in m_free)
            {
                GameObject.Destroy(m);
            }
        }

        /// <summary>
        /// Destroys every pooled material and empties the pool, so the next GetInstance copies the
        /// prototype again.
        /// </summary>
        public void ClearCache()
        {
            Reset();

            foreach (Material m in m_free)
            {
                GameObject.Destroy(m);
            }

            m_free.Clear();
        }
    }

    /// <summary>
    /// Copies of this struct share the same GameObject and component references. Calling SetSprite
    /// on a List element's copy therefore still acts on the pooled objects.
    /// </summary>
    struct TextMeshImpl
    {
        private TextMeshImpl(int _layer, GameObject _dest)
        {
            GameObject = new GameObject();
            GameObject.name = "TextMeshImpl";
            GameObject.transform.parent = _dest.transform;
            GameObject.transform.localPosition = _dest.transform.position;
            MeshRenderer = GameObject.AddComponent<MeshRenderer>();
            TextMesh = GameObject.AddComponent<TextMesh>();
            TextMesh.anchor = TextAnchor.UpperLeft;
            GameObject.layer = _layer;
        }

        /// <summary>
        /// Keyed per font and shared by all batches. UpdateMesh resets these pools at most once per
        /// frame.
        /// </summary>
        static Dictionary<Font, MaterialSource> s_materials = new Dictionary<Font, MaterialSource>();

        public GameObject GameObject;
        public MeshRenderer MeshRenderer;
        public TextMesh TextMesh;

        public static void ResetMaterials()
        {
            foreach (MaterialSource M in s_materials.Values)
            {
                M.Reset();
            }
        }

        public void Dispose()
        {
            GameObject.Destroy(TextMesh);
            GameObject.Destroy(MeshRenderer);
            GameObject.Destroy(GameObject);
        }

        public static Material GetMaterial(Font _font, ref Matrix4x4 _TRS)
        {
            if (_font == null)
            {
                return null;
            }

            if (!s_materials.ContainsKey(_font))
            {
                Material m = new Material (_font.material);
                // The copy keeps the font's material properties but renders with the
                // SpriteBatchText shader.
                m.shader = Shader.Find ("SpriteBatchText");
                m.name = "SpriteBatchText_" + _font.name;
                s_materials.Add (_font, new MaterialSource(m));
            }
            return s_materials[_font].GetInstance(ref _TRS);                
        }

        public static TextMeshImpl Create(int _layer, GameObject _dest)
        {
            return new TextMeshImpl (_layer, _dest);
        }

        public void SetSprite(List<Sprite> _sprites, int _index, ref Matrix4x4 _viewMatrix)
        {
            Sprite s = _sprites[_index];
            TextMesh.text = s.m_text;

            Font font = s.m_font;
            // Base size is 10 times the global font scale. The dummy fonts are drawn with the
            // substitute font at an extra scale, e.g. 1.5 * 2 gives a size of 30.
            float size = 10f * SpriteBatch.s_fontScale;
            if (font == SpriteBatch.s_dummyFont1)
            {
                font = SpriteBatch.s_substituteFont;
                size = 10f * SpriteBatch.s_fontScale * SpriteBatch.s_scaleFont1;
            }
            else if (font == SpriteBatch.s_dummyFont2)
            {
                font = SpriteBatch.s_substituteFont;
                size = 10f * SpriteBatch.s_fontScale * SpriteBatch.s_scaleFont2;
            }
            TextMesh.font = font;
            TextMesh.characterSize = size;

            // The mirrored position and negated x scale are undone by the outer (-1,-1,1) scale.
            // Pixel x = 100 on an 800-wide screen still ends at clip x = 2*100/800 - 1 = -0.75.
            // m_rot is in radians and is converted to degrees here.
            Matrix4x4 m = Matrix4x4.Scale(new Vector3(-1f, -1f, 1f)) * _viewMatrix * Matrix4x4.TRS(
                new Vector3(Screen.width - s.m_pos.x, Screen.height - s.m_pos.y, 0),
                Quaternion.AngleAxis(57.29578f * s.m_rot, Vector3.forward),
                new Vector3(-s.m_scale.x, s.m_scale.y, 1));
            Material mat = GetMaterial(TextMesh.font, ref m);
            // The render queue is the sprite's index in the batch, matching the s_materialQueue +
            // start queues of the texture meshes. This keeps text and sprites in submission order.
            mat.renderQueue = SpriteBatchImpl.s_materialQueue + _index;
            Color cNew = s.m_c;
            cNew.r *= cNew.a;
            cNew.g *= cNew.a;
            cNew.b *= cNew.a;

            mat.SetColor("Colour", s.m_c);
            mat.SetVector("Origin", new Vector4(s.m_origin.x - TextMesh.renderer.bounds.size.x, s.m_origin.y, 0, 0));
            MeshRenderer.sharedMaterial = mat;
            MeshRenderer.enabled = true;
        }
    }

    // the material queue used to sort meshes of the sprite batch
    public static int s_materialQueue = 3500;

    /// <summary>
    /// Default struct equality compares both fields, so there is one cached material per texture
    /// and render queue.
    /// </summary>
    struct MaterialKey
    {
        Texture Texture;
        int Queue;
        public MaterialKey(Texture _tex, int _queue)
        {
            Texture = _tex;
            Queue = _queue;
        }
    }

    public void Start()
    {
        EnsureCamera(m_layer, m_depth);
    }

    public void EnsureCamera(int _layer, float _depth)
    {
        //only build new camera if there isn't one
        if (m_camera == null)
        {
            m_camera = gameObject.AddComponent<Camera>();
        }

		m_layer = _layer;
		m_depth = _depth;
		
		// Each batch camera renders only its own layer, which keeps batches from drawing into each
		// other's cameras.
		m_camera.cullingMask = 1 << m_layer;

		m_camera.depth = m_depth;

        m_camera.rect = new Rect (0,
                                  0,
                                  1f,
                                  1f);

        // No clearing, so a batch overlays whatever cameras of lower depth have already drawn.
        m_camera.clearFlags = CameraClearFlags.Nothing;
        m_camera.orthographic = true;
        m_camera.orthographicSize = Screen.width;
        m_camera.aspect = (float)Screen.width / (float)Screen.height;
        m_camera.near = -1f;

        gameObject.transform.position = new Vector3(0, 0, m_camera.nearClipPlane + .1f);
    }

    /// <summary>
    /// The lookup is by object name. The component and camera are configured only on creation, so
    /// later _depth values are ignored. Keys above 31 give a negative layer.
    /// </summary>
    public static SpriteBatchImpl Get(int _key, float _depth)
    {
        string name = "SpriteBatchImplObject_" + _key;
        GameObject g = GameObject.Find( name );

        if (g == null)
        {
            //create object
            g = new GameObject(name);
        }

        //if the object doesnt have a SpriteBatchImpl component attach one
        if (g.GetComponent<SpriteBatchImpl>() == null)
        {
            g.AddComponent<SpriteBatchImpl>();
            g.GetComponent<SpriteBatchImpl>().EnsureCamera(s_spriteBatchLayer - _key, _depth);
        }

        return g.GetComponent<SpriteBatchImpl>();
    }

    /// <summary>
    /// Four vertices per sprite, in the order bottom-left, bottom-right, top-left, top-right.
    /// Triangles are (0,1,3) and (0,3,2).
    /// </summary>
    void SetSprites(Mesh _dest, List<Sprite> _sprites, Material _mat, int _start, int _count)
    {
        _dest.Clear();
        Vector3[] verts = new Vector3[_count * 4];
        Vector2[] uvs = new Vector2[_count * 4];
        Color[] colors = new Color[_count * 4];
        int[] tris = new int[_count * 6];

        // Converts pixels to UV with v counted from the top. On a 256-high texture, Y = 64 gives
        // v0 = 1 - 64/256 = 0.75.
        Vector2 uvScale = _mat.mainTexture == null ? Vector2.one : new Vector2((1.0f) / _mat.mainTexture.width, (-1.0f) / _mat.mainTexture.height);

        for (int i = 0; i < _count; ++i)
        {
            Sprite s = _sprites[i + _start];

            // Corners are relative to the scaled origin, e.g. width 32, origin 16 and scale 2 span
            // x = -32 to 32. They are then rotated about the origin and moved to m_pos.
            Vector3 bot = new Vector3(-s.m_origin.x * s.m_scale.x, -s.m_origin.y * s.m_scale.y, 0.0f);
            Vector3 top = new Vector3((s.m_source.Width - s.m_origin.x) * s.m_scale.x, (s.m_source.Height - s.m_origin.y) * s.m_scale.y, 0.0f);
            Vector3 offs = new Vector3(s.m_pos.x, s.m_pos.y, 0.0f);
            Quaternion rot = Quaternion.AngleAxis((180.0f / Mathf.PI) * s.m_rot, new Vector3(0.0f, 0.0f, 1.0f));

            verts[i * 4] = offs + rot * bot;
            verts[i * 4 + 1] = offs + rot * new Vector3(top.x, bot.y, 0.0f);
            verts[i * 4 + 2] = offs + rot * new Vector3(bot.x, top.y, 0.0f);
            verts[i * 4 + 3] = offs + rot * top;

            Vector2 uvEffect = Vector2.Scale(uvScale, s_uvEffects[(int)s.m_effects]);
            float u0 = (float)s.m_source.X * uvEffect.x;
            float u1 = (float)(s.m_source.X + s.m_source.Width) * uvEffect.x;
            float v0 = 1.0f + (float)s.m_source.Y * uvEffect.y;
            float v1 = 1.0f + (float)(s.m_source.Y + s.m_source.Height) * uvEffect.y;

            uvs[i * 4] = new Vector2(u0, v0);
            uvs[i * 4 + 1] = new Vector2(u1, v0);
            uvs[i * 4 + 2] = new Vector2(u0, v1);
            uvs[i * 4 + 3] = new Vector2(u1, v1);

            colors[i * 4] = s.m_c;
            colors[i * 4 + 1] = s.m_c;
            colors[i * 4 + 2] = s.m_c;
            colors[i * 4 + 3] = s.m_c;

            tris[i * 6] = i * 4 + 0;
            tris[i * 6 + 1] = i * 4 + 1;
            tris[i * 6 + 2] = i * 4 + 3;

            tris[i * 6 + 3] = i * 4 + 0;
            tris[i * 6 + 4] = i * 4 + 3;
            tris[i * 6 + 5] = i * 4 + 2;
        }

        _dest.vertices = verts;
        _dest.colors = colors;
        _dest.uv = uvs;
        _dest.SetTriangles(tris, 0);
    }

    /// <summary>
    /// Static and shared by every batch. Advance and ClearCache destroy its contents.
    /// </summary>
    static Dictionary<MaterialKey, Material> s_materials = new Dictionary<MaterialKey, Material> ();

    static Material GetMaterial(Texture _tex, int _renderQueue)
    {
        if (_tex == null)
        {
            return null;
        }

        MaterialKey key = new MaterialKey (_tex, _renderQueue);
        if (!s_materials.ContainsKey(key))
        {
            Material m = new Material (Shader.Find ("SpriteBatch"));
            s_materials.Add(key, m);
        }

        Material res = s_materials[key];

        // A cached material is reused by every call with the same key, so its texture and queue
        // are set again each time.
        res.SetTexture ("_MainTex", _tex);
        res.renderQueue = _renderQueue;

        return res;
    }

    public static int s_spriteBatchLayer = 31;
    static int s_clearCacheCount = 0;
    static int s_lastTextMaterialResetFrame = -1;

    public static void ClearCache()
    {
        foreach (Material M in s_materials.Values)
        {
            GameObject.Destroy(M);
        }
        s_materials.Clear();
        s_framesSinceLastClearCache = 0;
        // Bumping the counter makes every SpriteBatchImpl dispose its text meshes on its next
        // UpdateMesh.
        s_clearCacheCount++;
    }

    SpriteSortMode m_spriteSortMode;
      float m_depth = 8f;
    int m_layer = s_spriteBatchLayer;

    int m_clearCacheCount = 0;

    List<Mesh> m_sprites = new List<Mesh>();

    List<TextMeshImpl> m_textMeshes = new List<TextMeshImpl>();

    internal void UpdateMesh(List<Sprite> _sprites)
    {
        /// Reset the text mesh pool
        foreach (TextMeshImpl tm in m_textMeshes)
        {
            // All pooled text meshes are hidden. SetSprite re-enables only those used this pass,
            // so surplus ones stay invisible.
            tm.MeshRenderer.enabled = false;
        }
        // return all text materials to their pools once per frame, since the pools are shared by all batches
        if (s_lastTextMaterialResetFrame != Time.frameCount)
        {
            TextMeshImpl.ResetMaterials();
            s_lastTextMaterialResetFrame = Time.frameCount;
        }
        
        /// now remove all meshes so the update starts from a clean slate too
        foreach (Mesh m in m_sprites)
        {
            // Meshes are rebuilt every update, so the Add branches below always create a new Mesh.
            GameObject.Destroy(m);
        }

        m_sprites.Clear();

        /// this pass allows previously dead materials to be cleared
        if (m_clearCacheCount != s_clearCacheCount)
        {
            /// ClearCache produces this when it is time to restart all the sprites from zero
            foreach (Mesh m in m_sprites)
            {
                GameObject.Destroy (m);
            }

            m_sprites.Clear();

            foreach (TextMeshImpl m in m_textMeshes)
            {
                m.Dispose();
            }

            m_textMeshes.Clear();
            m_clearCacheCount = s_clearCacheCount;
        }

        /// @hack-quality just assume that that the camera's screen was resized
        m_camera.aspect = (float)Screen.width / (float)Screen.height;

        /// we dont need to bother if there a no sprites nobody's going to see them
        if (_sprites.Count == 0)
        {
            return;
        }

		int nextMesh = 0;
		int nextTM = 0;
		
        /// @convenience -> shift the coordinate system to be in the top left. Why would the
        /// unity team want this anyhow?
		Matrix4x4 mat = Matrix4x4.TRS (new Vector4(-1f, 1f, 0f, 0f),
		                               Quaternion.identity,
		                               new Vector4 (2f / (float)Screen.width, -2f / (float)Screen.height, 1f, 1f));
		
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		// The block carries the pixel-to-clip matrix to every DrawMesh call of this update.
		block.AddMatrix("TRS", mat);
		
        /// in this pass, record which notable points in the batch occur when the draw call
        /// will need to be split
		Texture lastTexture = null;
		
		int lastMaterialStart = 0;
		
		for (int index = 0; index < _sprites.Count; ++index) {
			// A mesh ends wherever the texture changes. Text sprites have no texture, so text
			// between two same-texture sprites splits them into two meshes, and runs of text
			// produce no mesh.
			if (lastTexture != _sprites [index].m_texture)
			{
				if (lastTexture != null)
                {
                    // draw the mesh constructed for this texture's sprites
					Material m = GetMaterial (lastTexture, SpriteBatchImpl.s_materialQueue + lastMaterialStart);
					if (nextMesh == m_sprites.Count)
					{
						m_sprites.Add(new Mesh());
					}
					SetSprites (m_sprites [nextMesh], _sprites, m, lastMaterialStart, index-lastMaterialStart);
					// Graphics.DrawMesh only submits for the current frame, so UpdateMesh must run
					// every frame for the batch to stay visible.
					Graphics.DrawMesh (m_sprites [nextMesh], Matrix4x4.identity, m,
					                  m_layer,
					                   m_camera, 0, block);
					nextMesh ++;
				}
				lastMaterialStart = index;
				lastTexture = _sprites [index].m_texture;
			}

			// Each text sprite takes the next pooled TextMesh; the pool grows only when it runs
			// out.
			if (_sprites[index].m_text != null)
			{
				// ensure there is a text mesh to draw the character
				if (nextTM == m_textMeshes.Count)
				{
					m_textMeshes.Add (TextMeshImpl.Create(m_layer, gameObject));
				}
				m_textMeshes[nextTM].SetSprite(_sprites, index, ref mat);
				nextTM ++;
			}
		}

		/// there is the leftover material after the split (or all of it if there never was a split)
		if (lastTexture != null)
		{
			// The final run of sprites goes from the last texture change to the end of the list.
			Material m = GetMaterial (lastTexture, SpriteBatchImpl.s_materialQueue + lastMaterialStart);
			if (nextMesh == m_sprites.Count)
			{
				m_sprites.Add(new Mesh());
			}
			SetSprites (m_sprites [nextMesh], _sprites, m, lastMaterialStart, _sprites.Count-lastMaterialStart);
			Graphics.DrawMesh (m_sprites [nextMesh], Matrix4x4.identity, m,
			                  m_layer,
				               m_camera, 0, block);
            nextMesh ++;
		}

    }
    /// <summary>
    /// After more than 100 counted calls the texture material cache is destroyed. Unlike ClearCache
    /// this leaves s_clearCacheCount alone, so text meshes survive.
    /// </summary>
    public static void Advance(bool _early)
    {
        s_framesSinceLastClearCache++;
        if (s_framesSinceLastClearCache > 100)
        {
            foreach (Material M in s_materials.Values)
            {
                GameObject.Destroy(M);
            }
            s_materials.Clear();
            s_framesSinceLastClearCache = 0;
        }

        // An early call cancels its own increment. If that call triggered the clear, the counter
        // ends at -1.
        if (_early)
        {
            s_framesSinceLastClearCache--;
        }
    }
    static int s_framesSinceLastClearCache = 0;

}
