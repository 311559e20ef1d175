/*
 * Builds a dirtied copy of a material's main texture by rendering into a render texture with a
 * private orthographic camera and a hidden quad on this object. On the first Update where replace
 * names and a dirt texture name are both set, DoMaterialSwap copies each child material whose name
 * contains a replace name, takes its _MainTex as the base texture and points the copy's _MainTex
 * at the shared render texture. After that, each Update redraws when the inputs changed, when the
 * render texture lost its content, or when a dirtiness value moved more than UpdateSensitivity
 * since the last draw. A redraw paints the base texture first, then stacks dirt layers whose alpha
 * follows dirtiness, with the object moved onto c_layer and the main camera switched off for the
 * duration.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendering;

public class FurDirtComponent : MonoBehaviour
{
    /// <summary>
    /// Layer the object sits on during a redraw; the internal camera's culling mask holds only this
    /// layer, so it sees this object while it is there.
    /// </summary>
    public const int c_layer = 28;
    public string initialDirtTextureName;
    public string initialBaseTextureName;
    /// <summary>
    /// Comma-separated names that Awake splits into m_replaceNames; "Body,Head" gives two entries,
    /// each matched as a substring of material names.
    /// </summary>
    public string initialReplaceNames;

    /// <summary>
    /// One inner list per dirt group, indexed in step with m_currentDirtiness and m_lastDirtiness;
    /// LoadNewDirtTextures always builds exactly one group.
    /// </summary>
    List<List<Texture2D>> m_dirtTextures;

    RenderTexture m_renderTexture;
    Texture m_baseTexture;
    float[] m_currentDirtiness;
    /// <summary>
    /// Dirtiness per group at the last redraw; UpdateDirtTexture compares it with
    /// m_currentDirtiness to decide whether to redraw.
    /// </summary>
    float[] m_lastDirtiness;

    string[] m_replaceNames;
    bool m_initialised;
    string m_baseTextureName = string.Empty;
    string m_dirtTextureName = string.Empty;
    float m_dirtBrightness = 1.0f;

    /// <summary>
    /// Forces the next UpdateDirtTexture to redraw; set by a brightness change, new dirt textures
    /// or RegenerateTexture, and cleared at the end of every update pass.
    /// </summary>
    bool m_inputsChanged;
    Material m_quadMaterial;
    MeshRenderer m_meshRenderer;
    MeshFilter m_meshFilter;
    Camera m_internalCam;

    public float DirtBrightness
    {
        get { return m_dirtBrightness; }
        set
        {
            // Only a real change raises the flag, and |= keeps an already pending flag set.
            m_inputsChanged |= m_dirtBrightness != value;
            m_dirtBrightness = value;
        }
    }

    public float[] Dirtiness
    {
        // Returns the live array, so writing its elements changes dirtiness directly and the next
        // Update sees it.
        get { return m_currentDirtiness; }
    }

    public string[] ReplaceNames
    {
        get { return m_replaceNames; }
        set
        {
            // Stores a copy, so later edits to the caller's array do not change what
            // DoMaterialSwap matches.
            m_replaceNames = value.Clone() as string[];
        }
    }

    /// <summary>
    /// Smallest change in a clamped dirtiness value that triggers a redraw; at the default of zero,
    /// any nonzero change redraws.
    /// </summary>
    public float UpdateSensitivity
    {
        get;
        set;
    }

    public string DirtTextureName
    {
        get
        {
            return m_dirtTextureName;
        }
        set
        {
            // Reloading only for a different name avoids rebuilding the layer list and resetting
            // dirtiness to zero.
            if(value != m_dirtTextureName)
            {
                LoadNewDirtTextures(value);
                m_dirtTextureName = value;
            }
        }
    }

    public string BaseTextureName
    {
        get
        {
            return m_baseTextureName;
        }
        set
        {
            if(value != m_baseTextureName)
            {
                LoadNewBaseTexture(value);
                m_baseTextureName = value;
            }
        }
    }

    public void Awake()
    {
        // Update waits for both m_replaceNames and a non-empty dirt texture name, so both are set
        // here from the inspector fields.
        if(initialReplaceNames != null)
        {
            m_replaceNames = initialReplaceNames.Split(',');
            BaseTextureName = initialBaseTextureName;
            DirtTextureName = initialDirtTextureName;
        }
        // Quad spanning 0..1 in x and y at depth 0.5, wired below as a four-index triangle strip.
        Vector3[] verts = new Vector3[4];
        verts[0] = new Vector3(1,0,0.5f);
        verts[1] = new Vector3(0,0,0.5f);
        verts[2] = new Vector3(1,1,0.5f);
        verts[3] = new Vector3(0,1,0.5f);
        int[] tris = {0,1,2,3};
        m_meshFilter = gameObject.AddComponent<MeshFilter>();
        m_meshFilter.mesh.vertices = verts;
        m_meshFilter.mesh.SetTriangleStrip(tris, 0);
        m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        // Kept hidden so the quad only appears while UpdateDirtTexture is rendering.
        m_meshRenderer.enabled = false;
        m_quadMaterial = new Material(Shader.Find("DirtRender"));
        m_meshRenderer.material=m_quadMaterial;
        
        // Disabled so it renders only on explicit Render calls; with clear flags Nothing,
        // successive renders stack on the target.
        m_internalCam = gameObject.AddComponent<Camera>();
        m_internalCam.clearFlags=CameraClearFlags.Nothing;
        m_internalCam.backgroundColor=Color.cyan;
        m_internalCam.cullingMask=1 << c_layer;
        m_internalCam.nearClipPlane=0;
        m_internalCam.orthographic=true;
        m_internalCam.enabled=false;
    }

    public void Start()
    {
    }

    public void Update()
    {
        if (!m_initialised)
        {
            // The swap runs once; until both inputs exist, Update retries every frame.
            if (m_replaceNames != null && !string.IsNullOrEmpty(m_dirtTextureName))
            { 
                DoMaterialSwap();
                m_initialised = true;
            }
        }
        UpdateDirtTexture();

    }

    public void OnDestroy()
    {
    }

    public float OverallDirtiness
    {
        set
        {
            // Every group gets the same value clamped to 0..1; setting 1.5 stores 1.
            for(int i=0;i<m_currentDirtiness.Length;i++)
            {
                m_currentDirtiness[i] = Mathf.Clamp01(value);
            }
        }
    }

    public void RegenerateTexture()
    {
        // The raised flag makes this update redraw even if dirtiness has not moved.
        m_inputsChanged = true;
        UpdateDirtTexture();
    }

    void LoadNewBaseTexture(string _name)
    {

    }

    void LoadNewDirtTextures(string _baseName)
    {
        // Loads name_0, name_1 and so on until the first lookup returns null, so "Mud" loads
        // "Mud_0", "Mud_1" and stops at the first gap in numbering.
        List<Texture2D> layerList = new List<Texture2D>();
        int i = 0;
        while(true)
        {
            string currentName = string.Format("{0}_{1}",_baseName,i);
            Texture2D texture = ResTexture2D.Get(currentName, true);
            if(texture != null)
            {
                layerList.Add(texture);
            }
            else
            {
                break;
            }
            ++i;
        }
        // Replaces all groups with this single list and resets both dirtiness arrays to zero.
        m_dirtTextures = new List<List<Texture2D>>() { layerList };
        m_lastDirtiness = new float[1] { 0.0f };
        m_currentDirtiness = new float[1] { 0.0f };
        m_inputsChanged = true;
    }

    public void DoMaterialSwap()
    {
        // Each matching material slot on any child renderer gets its own material copy whose
        // _MainTex is the shared render texture.
        foreach(var r in gameObject.GetComponentsInChildren<Renderer>())
        {
            Material[] mats = r.sharedMaterials;
            for(int i=0;i<mats.Length;i++)
            {
                Material m = mats[i];
                // A material matching several names is copied once per match, and m_baseTexture
                // ends up as the texture of the last match found.
                foreach(string matName in ReplaceNames)
                {
                    if(m.name.Contains(matName))
                    {
                        m_baseTexture = m.GetTexture("_MainTex");
                        if(m_renderTexture != null)
                        {
                            // The render texture is reused only while its size equals the base
                            // texture; otherwise it is released and rebuilt at the new size.
                            if (m_renderTexture.width != m_baseTexture.width || m_renderTexture.height != m_baseTexture.height)
                            {
                                m_renderTexture.Release();
                                m_renderTexture = null;
                            }
                        }
                        if(m_renderTexture == null)
                        {
                            // Created with no depth buffer and made the internal camera's target,
                            // so each Render writes into it.
                            m_renderTexture = new RenderTexture(m_baseTexture.width, m_baseTexture.height, 0);
                            m_renderTexture.name = "Dirt Texture";
                            m_internalCam.targetTexture = m_renderTexture;
                        }
                        mats[i] = new Material(m);
                        mats[i].SetTexture("_MainTex",m_renderTexture);
                    }
                }
            }
            // sharedMaterials returns an array copy, so the edited array must be assigned back for
            // the renderer to use it.
            r.sharedMaterials = mats;
        }
    }

    void UpdateDirtTexture()
    {
        if(m_baseTexture == null || m_dirtTextures == null)
        {
            Debug.LogError("Missing textures");
            return;
        }
        bool redraw = m_inputsChanged;
        // A created render texture can lose its content, and IsCreated returning false forces a
        // full redraw.
        if ((bool)m_renderTexture && !m_renderTexture.IsCreated())
        {
            Dbg.Log("UpdateDirtTexture: render texture content lost.. recreating");
            redraw = true;
        }

        for(int j =0;j<m_currentDirtiness.Length;j++)
        {
            // Both values are clamped to 0..1 first; with sensitivity 0.1 and last 0.45, a current
            // value of 0.5 does not redraw but 0.6 does, since 0.15 exceeds 0.1.
            float currentDirtiness = Mathf.Max(0,Mathf.Min(1,m_currentDirtiness[j]));
            float lastDirtiness = Mathf.Max(0,Mathf.Min(1,m_lastDirtiness[j]));


            if(System.Math.Abs(currentDirtiness - lastDirtiness) > UpdateSensitivity)
            {
                redraw = true;
            }
        }
        if (redraw)
        {
            // The main camera is turned off during the off-screen renders and re-enabled
            // afterwards.
            Camera main = Camera.main;
            if (main != null)
            {
                main.enabled = false;
            }
            m_internalCam.enabled=true;
            m_meshRenderer.enabled=true;
            int oldLayer = gameObject.layer;
            // Moving onto c_layer puts the quad inside the internal camera's culling mask; the old
            // layer is restored at the end.
            gameObject.layer = c_layer;
            
            // First pass clears to solid red and draws the base texture unscaled; clear flags then
            // go back to Nothing so the dirt passes draw over it.
            m_quadMaterial.SetTexture("_InputTexture",m_baseTexture);
            m_quadMaterial.SetVector("_ColourMultiply", new Vector4(1,1,1,1));
            m_meshRenderer.material = m_quadMaterial;
            m_internalCam.backgroundColor = Color.red;
            m_internalCam.clearFlags = CameraClearFlags.SolidColor;
            m_internalCam.Render();
            m_internalCam.clearFlags = CameraClearFlags.Nothing;

            for(int i=0;i<m_dirtTextures.Count;i++)
            {
                // Recording the drawn value here is what the sensitivity check later compares
                // against.
                m_lastDirtiness[i] = m_currentDirtiness[i];
                // Dirtiness becomes a count of layers: 0.6 with 3 textures gives 1.8, so layer 0
                // draws at power 1, layer 1 at 0.8, and layer 2 stops the loop at -0.2.
                float dirtiness = m_currentDirtiness[i]*m_dirtTextures[i].Count;
                for(int j=0;j<m_dirtTextures[i].Count;j++)
                {
                    float power = (float)System.Math.Min(dirtiness-(float)j,1);
                    if(power <= 0)
                    {
                        break;
                    }
                    Texture2D texture = m_dirtTextures[i][j];
                    m_quadMaterial.SetTexture("_InputTexture",texture);
                    // DirtBrightness goes into RGB and the layer's power into alpha.
                    m_quadMaterial.SetVector("_ColourMultiply", new Vector4(DirtBrightness, DirtBrightness, DirtBrightness, power));
                    m_internalCam.Render();
                }
            }
            if(main != null)
            {
                main.enabled = true;
            }
            m_internalCam.enabled = false;
            m_meshRenderer.enabled = false;
            gameObject.layer = oldLayer;
        }
        // Cleared whether or not a redraw happened.
        m_inputsChanged = false;
    }
}
