/*
 * Sets the draw order of fur materials on skinned meshes by their depth along the camera's view,
 * in edit mode as well as play. Start scans child SkinnedMeshRenderers; for each material whose
 * name contains _Shell it makes sure _Fin, _ClearShell and _FurCore partners exist, copying the
 * shell when one is missing, gives them their shaders and the shell's fur length and textures, and
 * builds a FurMaterialEntry for that submesh. Start also edits the mesh's vertex colours and
 * normalises its tangents. Each Update re-skins every entry's sample vertices with the current
 * bones, sorts entries far to near, and gives each entry's four materials consecutive render
 * queues, stepping higher when neighbouring centres lie along the view direction.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FurMaterialSort : MonoBehaviour
{
    /// <summary>
    /// Per-submesh record of the four fur materials plus six skinned sample points whose average is
    /// the centre used for depth sorting.
    /// </summary>
    class FurMaterialEntry : System.IComparable<FurMaterialEntry>
    {
        public Material m_finMaterial;
        public Material m_shellMaterial;
        public Material m_clearShellMaterial;
        public Material m_coreMaterial;
        public SkinnedMeshRenderer m_renderer;
        public int m_subMesh;
        public Vertex[] m_verts;
        Vector3 m_centre;
        /// <summary>
        /// Centre dotted with the main camera's forward vector; it differs from depth along the
        /// view axis only by a constant, so sorting by it gives the same order.
        /// </summary>
        float m_cameraDistance;

        public FurMaterialEntry(SkinnedMeshRenderer _renderer, int _matIndex)
        {
            m_renderer = _renderer;
            m_subMesh = _matIndex;

            // sample verts
            Vector3[] vertSamples = {    
                Vector3.forward,
                Vector3.up,
                Vector3.left,
                -Vector3.forward,
                -Vector3.up,
                -Vector3.left
            };

            // One vertex per sample direction; slot s keeps the submesh vertex scoring highest
            // along vertSamples[s].
            m_verts = new Vertex[vertSamples.Length];
            int[] tris = _renderer.sharedMesh.GetTriangles(_matIndex);
            Vector3[] meshVerts = _renderer.sharedMesh.vertices;
            BoneWeight[] meshWeights = _renderer.sharedMesh.boneWeights;

            // we don't know the data is complete with regards to sub meshes,
            // so initialise vert data to vert zero and take it from them

            int tr0 = tris[0];
            // All slots start from the first index of the submesh, so a slot the search never
            // improves still holds a vertex of this submesh.
            for (int i = 0; i < m_verts.Length; ++i)
            {
                m_verts[i] = new Vertex();
                m_verts[i].m_meshPos = meshVerts[tr0];
                // Each bone's bind pose maps the mesh vertex into that bone's space; Update maps
                // these back to world space through the live bones and blends them by weight.
                m_verts[i].m_pos0 = _renderer.sharedMesh.bindposes[meshWeights[tr0].boneIndex0].MultiplyPoint3x4(meshVerts[tr0]);
                m_verts[i].m_pos1 = _renderer.sharedMesh.bindposes[meshWeights[tr0].boneIndex1].MultiplyPoint3x4(meshVerts[tr0]);
                m_verts[i].m_pos2 = _renderer.sharedMesh.bindposes[meshWeights[tr0].boneIndex2].MultiplyPoint3x4(meshVerts[tr0]);
                m_verts[i].m_pos3 = _renderer.sharedMesh.bindposes[meshWeights[tr0].boneIndex3].MultiplyPoint3x4(meshVerts[tr0]);
                m_verts[i].m_weights = meshWeights[tr0];
            }

            // The score for direction s is the dot product divided by boneIndex0 plus 8, which
            // favours low first-bone indices: dot 2 on bone 0 scores 0.25, while dot 3 on bone 8
            // scores only 0.1875.
            const float bias = 8.0f;
            foreach (int t in tris)
            {
                for (int s = 0; s < vertSamples.Length; ++s)
                {
                    if (Vector3.Dot(meshVerts[t], vertSamples[s]) / (meshWeights[t].boneIndex0 + bias) > Vector3.Dot(m_verts[s].m_meshPos, vertSamples[s]) / (m_verts[s].m_weights.boneIndex0 + bias))
                    {
                        m_verts[s].m_meshPos = meshVerts[t];
                        m_verts[s].m_pos0 = _renderer.sharedMesh.bindposes[meshWeights[t].boneIndex0].MultiplyPoint3x4(meshVerts[t]);
                        m_verts[s].m_pos1 = _renderer.sharedMesh.bindposes[meshWeights[t].boneIndex1].MultiplyPoint3x4(meshVerts[t]);
                        m_verts[s].m_pos2 = _renderer.sharedMesh.bindposes[meshWeights[t].boneIndex2].MultiplyPoint3x4(meshVerts[t]);
                        m_verts[s].m_pos3 = _renderer.sharedMesh.bindposes[meshWeights[t].boneIndex3].MultiplyPoint3x4(meshVerts[t]);
                        m_verts[s].m_weights = meshWeights[t];
                    }
                }
            }

            // Computes the first centre and distance at once, so the entry can be sorted before
            // any later Update.
            Update(m_renderer.bones);
        }

        public int CompareTo(FurMaterialEntry _other)
        {
            // Operands are swapped so larger distances sort first: Array.Sort puts far entries at
            // the start and near ones at the end.
            return _other.GetDistance().CompareTo(this.GetDistance());
        }

        public void Update(Transform[] _bones)
        {
            Vector3 sampleCentre = Vector3.zero;
            // Each sample is skinned by summing its four bone-space positions, each transformed by
            // its live bone and scaled by its weight.
            for (int i = 0; i < m_verts.Length; ++i)
            {
                Vector3 xformedPos =
                    (_bones[m_verts[i].m_weights.boneIndex0].TransformPoint(m_verts[i].m_pos0) * m_verts[i].m_weights.weight0) +
                    (_bones[m_verts[i].m_weights.boneIndex1].TransformPoint(m_verts[i].m_pos1) * m_verts[i].m_weights.weight1) +
                    (_bones[m_verts[i].m_weights.boneIndex2].TransformPoint(m_verts[i].m_pos2) * m_verts[i].m_weights.weight2) +
                    (_bones[m_verts[i].m_weights.boneIndex3].TransformPoint(m_verts[i].m_pos3) * m_verts[i].m_weights.weight3);

                m_verts[i].m_xformedPos = xformedPos;
                sampleCentre += xformedPos;

            }
            // The centre is the plain average of the six skinned samples.
            m_centre = sampleCentre / (float)m_verts.Length;

            // Without a main camera the previous distance is kept.
            if (Camera.main != null)
                m_cameraDistance = Vector3.Dot(Camera.main.transform.forward, m_centre);
        }

        public Vector3 CurrentCenter()
        {
            return m_centre;
        }

        public float GetDistance()
        {
            return m_cameraDistance;
        }

        /// <summary>
        /// m_meshPos is the raw mesh vertex used for the search, m_pos0 to m_pos3 its position in
        /// each bone's space, and m_xformedPos the last skinned result.
        /// </summary>
        public struct Vertex
        {
            public Vector3 m_meshPos;
            public Vector3 m_pos0;
            public Vector3 m_pos1;
            public Vector3 m_pos2;
            public Vector3 m_pos3;
            public Vector3 m_xformedPos;
            public BoneWeight m_weights;
        }

    }

    // components
    FurMaterialEntry[] m_entries = null;

    public void Start()
    {
        // set sort order
        List<FurMaterialEntry> outputEntries = new List<FurMaterialEntry>();
        // Every component under this object is fetched and then filtered down to
        // SkinnedMeshRenderer.
        Component[] renderers = GetComponentsInChildren(typeof(Component));
        foreach (Component component in renderers)
        {
            SkinnedMeshRenderer smr = component as SkinnedMeshRenderer;
            if (smr != null && smr.sharedMaterials != null)
            {
                List<Material> mats = new List<Material>();
                foreach (Material m in smr.sharedMaterials)
                {
                    // Null material slots are dropped before names are matched.
                    if( m != null)
                    {
                        mats.Add(m);
                    }
                }
                Dictionary<string, int> matDict = new Dictionary<string, int>();
                List<string> shellList = new List<string>();
                for (int i = 0; i < mats.Count; ++i)
                {
                    Material mat = mats[i];
                    // The material itself is renamed without "(Clone)", "(Instance)" and trailing
                    // spaces, so "Cat_Shell (Instance)" is keyed as "Cat_Shell"; two materials
                    // reducing to the same name make Add throw.
                    mat.name = mat.name.Replace("(Clone)", string.Empty).Replace("(Instance)",string.Empty).TrimEnd(' ');
                    matDict.Add(mat.name, i);
                    // The base name is the name with _Shell removed, so "Cat_Shell" gives "Cat".
                    if (mat.name.Contains("_Shell"))
                        shellList.Add(mat.name.Replace("_Shell", string.Empty));
                }

                foreach (string s in shellList)
                {
                    // Missing partners are appended as copies of the shell with their new index
                    // recorded, so every shell ends up with _Fin, _ClearShell and _FurCore
                    // entries.
                    int shellMat = matDict[s + "_Shell"];
                    if (!matDict.ContainsKey(s + "_Fin"))
                    {
                        matDict.Add(s + "_Fin", mats.Count);
                        mats.Add(GameObject.Instantiate(mats[shellMat] as Material) as Material);
                    }
                    if (!matDict.ContainsKey(s + "_ClearShell"))
                    {
                        matDict.Add(s + "_ClearShell", mats.Count);
                        mats.Add(GameObject.Instantiate(mats[shellMat] as Material) as Material);
                    }
                    if (!matDict.ContainsKey(s + "_FurCore"))
                    {
                        matDict.Add(s + "_FurCore", mats.Count);
                        mats.Add(GameObject.Instantiate(mats[shellMat] as Material) as Material);
                    }
                    // The shell's position in the material list is passed as the submesh index, so
                    // the sample points come from that submesh's triangles.
                    FurMaterialEntry entry = new FurMaterialEntry(smr, shellMat);

                    entry.m_finMaterial = mats[matDict[s + "_Fin"]];
                    entry.m_shellMaterial = mats[matDict[s + "_Shell"]];
                    entry.m_clearShellMaterial = mats[matDict[s + "_ClearShell"]];
                    entry.m_coreMaterial = mats[matDict[s + "_FurCore"]];
                    
                    // setup properties
                    // use shell length and properties wherever they're used
                    float fLength = entry.m_shellMaterial.GetFloat("_FurLength");
                    float oldLength = entry.m_finMaterial.GetFloat("_FurLength");
                    // Each partner is renamed and switched to its own shader; all three take the
                    // shell's _FurLength and _MainTex, and the fin also gets _FinTex.
                    entry.m_finMaterial.name = s + "_Fin";
                    entry.m_finMaterial.shader = Shader.Find("FurFin");
                    entry.m_finMaterial.SetFloat("_FurLength", fLength);
                    entry.m_finMaterial.SetTexture("_MainTex", entry.m_shellMaterial.GetTexture("_MainTex"));
                    entry.m_finMaterial.SetTexture("_FinTex", entry.m_shellMaterial.GetTexture("_FinTex"));

                    entry.m_clearShellMaterial.name = s + "_ClearShell";
                    entry.m_clearShellMaterial.shader = Shader.Find("FurClear");
                    entry.m_clearShellMaterial.SetFloat("_FurLength", fLength);
                    entry.m_clearShellMaterial.SetTexture("_MainTex", entry.m_shellMaterial.GetTexture("_MainTex"));

                    entry.m_coreMaterial.name = s + "_FurCore";
                    entry.m_coreMaterial.shader = Shader.Find("FurCore");
                    entry.m_coreMaterial.SetFloat("_FurLength", fLength);
                    entry.m_coreMaterial.SetTexture("_MainTex", entry.m_shellMaterial.GetTexture("_MainTex"));

                    // For every vertex of the shell submesh, the blue channel of the vertex colour
                    // is overwritten with its alpha, and the result is written back to the shared
                    // mesh; repeated indices give the same result.
                    Color[] colors = smr.sharedMesh.colors;
                    int[] tris = smr.sharedMesh.GetTriangles(entry.m_subMesh);
                    foreach (int i in tris)
                    {
                        float alphasave = colors[i].a;
                        colors[i] = new Color(colors[i].r, colors[i].g, alphasave, colors[i].a);
                    }
                    smr.sharedMesh.colors = colors;
                    outputEntries.Add(entry);
                }
                // Gives the renderer the extended list, with any new partner copies after the
                // original materials.
                smr.materials = mats.ToArray();

                // tangents need to be normalized
                Vector4[] tangents = smr.sharedMesh.tangents;
                // Each tangent's xyz is normalised and w kept; a zero tangent normalises to zero
                // and is replaced by (1,0,0,1).
                for (int i = 0; i < tangents.Length; ++i)
                {
                    Vector3 t = new Vector3(tangents[i].x, tangents[i].y,tangents[i].z);
                    t.Normalize();
                    if(t.sqrMagnitude < 0.1)
                    {
                        tangents[i] = new Vector4(1,0,0,1);
                    }
                    else
                    {
                        tangents[i].x = t.x;
                        tangents[i].y = t.y;
                        tangents[i].z = t.z;
                    }

                }
                smr.sharedMesh.tangents = tangents;
            }
        }
        m_entries = outputEntries.ToArray();
    }

    void Update()
    {
        // Entries are built here if Start has not filled them yet.
        if (m_entries == null)
            Start();

        if (Camera.main != null && m_entries.Length > 0)
        {
            foreach (var entry in m_entries)
                entry.Update(entry.m_renderer.bones);

            // re-order entries
            System.Array.Sort<FurMaterialEntry>(m_entries);

            // Render queues start at 3500 plus four per entry: with 5 entries the first entry
            // always gets 3520 to 3523, since its step from itself is zero.
            int entryCount = m_entries.Length;

            // larger number is closer spawn range is above shell range
            int toggle = 3500 + (4 * entryCount);
            Vector3 last = m_entries[0].CurrentCenter();
            
            for (int i = 0; i < entryCount; ++i)
            {
                Vector3 centre = m_entries[i].CurrentCenter();
                Vector3 vnorm = (centre - last).normalized;

                // The absolute dot product of the step from the previous centre with the camera's
                // forward axis; above 0.3 the queue moves up by 4, otherwise the entry shares the
                // previous entry's queues.
                float angle = Mathf.Abs(Vector3.Dot(vnorm, Camera.main.transform.forward));
                if (angle > 0.3f)
                {
                    // spawn
                    toggle += 4;
                }
                last = centre;

                // Within an entry the order is clear shell, core, fin, then shell, because higher
                // render queues draw later.
                m_entries[i].m_clearShellMaterial.renderQueue = toggle;
                m_entries[i].m_coreMaterial.renderQueue = toggle + 1;
                m_entries[i].m_finMaterial.renderQueue = toggle + 2;
                m_entries[i].m_shellMaterial.renderQueue = toggle + 3;

            }
        }
    }
}
