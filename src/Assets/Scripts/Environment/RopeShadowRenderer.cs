using UnityEngine;

//! Just like the standard rope renderer, but with a pre-calculated shadow underneath.
public class RopeShadowRenderer : RopeRendererBase
{
    //! Height of the plane the shadow is cast onto
    public float FloorHeight = 0.0f;
    //! Name of the material the post uses in resources
    public string PostMaterialName = string.Empty;
    //! Name of the material the post shadow uses in resources
    public string PostShadowMaterialName = string.Empty;
    //! Height of the post
    public float PostHeight = 100.0f;
    //! Half of the post thickness
    protected float m_halfPostThickness = 5.0f;
    //! Half of the post shadow thickness
    protected float m_halfPostShadowThickness = 10.0f;

    //! The post thickness
    public float PostThickness
    {
        get { return m_halfPostThickness * 2.0f; }
        set { m_halfPostThickness = value * 0.5f; }
    }

    //! The post shadow thickness
    public float PostShadowThickness
    {
        get { return m_halfPostShadowThickness * 2.0f; }
        set { m_halfPostShadowThickness = value * 0.5f; }
    }

    Vector3[] m_projectedPositions;
    private bool m_materialsReady;

    //! Load the materials for ourselves the post and the post shadow
    public void EnsureMaterials()
    {
        // Loads only once, and only after all three names are set. A material that fails to load
        // is logged but still counts as ready, so it is never retried.
        if (!m_materialsReady && RopeMaterialName.Length > 0 && PostShadowMaterialName.Length > 0 && PostMaterialName.Length > 0)
        {
            // The slot order must match the submesh indices set in LateUpdate: 0 rope shadow, 1
            // post shadow, 2 post.
            Material[] materials = new Material[3];
            materials[0] = Resources.Load("Materials/" + RopeMaterialName, typeof(Material)) as Material;
            if (materials[0] == null) Debug.LogError("Could not find material Materials/" + RopeMaterialName);
            materials[1] = Resources.Load("Materials/" + PostShadowMaterialName, typeof(Material)) as Material;
            if (materials[1] == null) Debug.LogError("Could not find material Materials/" + PostShadowMaterialName);
            materials[2] = Resources.Load("Materials/" + PostMaterialName, typeof(Material)) as Material;
            if (materials[2] == null) Debug.LogError("Could not find material Materials/" + PostMaterialName);
            m_meshRenderer.materials = materials;
            m_materialsReady = true;
        }
    }

    //! Ensure that we have our materials loaded OK.
    public void Update()
    {
        EnsureMaterials();
    }

    //! Set the number of positions in the rope. This needs to be equal to its previous value otherwise the vertex buffer will not big enough.
    public override void SetNumPositions(int _num)
    {
        // NOTE - if it gets resized it will need to fin the vert position indices and update them to point to the right block
        base.SetNumPositions(_num);
        m_projectedPositions = new Vector3[_num];

        // Two vertices per rope position, then four for the post shadow and four for the post. For
        // example, _num = 10 gives 28 vertices: the post shadow uses 20..23 and the post uses
        // 24..27.
        int numVerts = _num * 2 + 4 + 4;
        m_vertPositions = new Vector3[numVerts];
        m_vertUVs = new Vector2[numVerts];
        m_ropeTriangles = new int[_num * 2];
        m_meshFilter.mesh.vertices = m_vertPositions;
        m_meshFilter.mesh.uv = m_vertUVs;

        // Create the triangle array: a triangle strip from beginning of the vert pos array
        int vp = 0;
        // Rope strip indices run from 0 to _num*2-1, one per shadow vertex. The two quad strips
        // follow on, four indices each.
        for (int i = 0; i < m_ropeTriangles.Length; i++)
        {
            m_ropeTriangles[i] = vp++;
        }

        for (int i = 0; i < m_postTriangles.Length; i++)
        {
            m_postShadowTriangles[i] = vp++;
        }

        for (int i = 0; i < m_postShadowTriangles.Length; i++)
        {
            m_postTriangles[i] = vp++;
        }

        // We need three submeshes: rope shadow, post shadow, post
        m_meshFilter.mesh.subMeshCount = 3;
    }

    //! Late update so we can redraw the rope after the CCD
    public void LateUpdate()
    {
        // Skips drawing until SetNumPositions has allocated the buffers and the materials are
        // assigned.
        if (m_vertPositions == null || !m_materialsReady)
            return;

        DrawRopeShadow();
        DrawPostShadow();
        DrawPost();

        // All three Draw calls fill the shared arrays first, and the whole buffer is uploaded
        // once.
        m_meshFilter.mesh.vertices = m_vertPositions;
        m_meshFilter.mesh.uv = m_vertUVs;
        m_meshFilter.mesh.SetTriangleStrip(m_ropeTriangles, 0); // Set only the rope section
        m_meshFilter.mesh.SetTriangleStrip(m_postShadowTriangles, 1);
        m_meshFilter.mesh.SetTriangleStrip(m_postTriangles, 2);
    }

    //! Calculate the coordinates of the shadow polygons
    private void DrawRopeShadow()
    {
        // Without light settings, the rope shadow vertices keep their previous values.
        if (GlobalLightSettings.Instance == null) return;
        Vector3 light_dir = GlobalLightSettings.Instance.light.transform.forward;
        // Scales the light direction so its y is -1. Moving a point by this times its height above
        // the floor then lands it on the floor. The light must point downward.
        light_dir /= -light_dir.y;

        for (int i = 0; i < m_positions.Length; i++) // calculate projected shadow vertices.
        {
            // Example: a point at y = 30 with floor 0 and light_dir (0.5, -1, 0) moves 15 along x
            // and ends at y = 0.
            m_projectedPositions[i] = m_positions[i] + (light_dir * (m_positions[i].y - FloorHeight));
        }

        // Calculate the rope polygons 
        int idx = 0;
        float tileCoord = 0.0f;
        // The first link has no previous link, so one is mirrored from position 1. This needs at
        // least two positions.
        Vector3 nextlink = m_projectedPositions[0] + (m_projectedPositions[0] - m_projectedPositions[1]);
        foreach (Vector3 link in m_projectedPositions)
        {
            // Calculate a perpendicular vector to the difference between this link and the next
            // Use that to extrude a pair of points left and right
            Vector3 linkLine = Vector3.Normalize(link - nextlink);
            // Horizontal perpendicular of linkLine, rotated 90 degrees in XZ. The projected points
            // are all at floor height, so it has unit length.
            Vector3 sideVec = new Vector3(linkLine.z, 0, -linkLine.x);

            Vector3 leftVert = link + (m_halfThickness * sideVec);
            Vector3 rightVert = link - (m_halfThickness * sideVec);

            // Only the object's position is subtracted. The vertices are therefore correct only
            // while the object has identity rotation and scale.
            m_vertPositions[idx] = leftVert - gameObject.transform.position;
            m_vertUVs[idx] = new Vector2(tileCoord, 0.0f);
            idx++;

            m_vertPositions[idx] = rightVert - gameObject.transform.position;
            m_vertUVs[idx] = new Vector2(tileCoord, 1.0f);
            idx++;

            // U advances by the tiling rate for each link. V is 0 or 1 across the rope's width.
            tileCoord += RopeTextureTilingRate;

            nextlink = link;
        }
    }

    //! Calculate the coordinates of the post shadow
    private void DrawPostShadow()
    {
        if (GlobalLightSettings.Instance == null) return;
        Vector3 light_dir = GlobalLightSettings.Instance.light.transform.forward;
        light_dir /= -light_dir.y;

        Vector3 startPoint = m_positions[m_positions.Length - 1];
        startPoint.y = FloorHeight;
        // Shadow of the post top, which sits PostHeight above the floor. The y is reset so that
        // both ends lie exactly on the floor.
        Vector3 endPoint = startPoint + PostHeight * light_dir;
        endPoint.y = FloorHeight;

        Vector3 line = Vector3.Normalize(endPoint - startPoint);
        Vector3 sideVec = new Vector3(line.z, 0, -line.x);

        // The post shadow starts right after the rope's two vertices per position, matching the
        // layout from SetNumPositions.
        int postShadowVp = m_positions.Length * 2;

        m_vertPositions[postShadowVp] = startPoint + m_halfPostShadowThickness * sideVec - gameObject.transform.position;
        m_vertUVs[postShadowVp] = new Vector2(1f, 0f);
        postShadowVp++;

        m_vertPositions[postShadowVp] = startPoint - m_halfPostShadowThickness * sideVec - gameObject.transform.position;
        m_vertUVs[postShadowVp] = new Vector2(0f, 0f);
        postShadowVp++;

        m_vertPositions[postShadowVp] = endPoint + m_halfPostShadowThickness * sideVec - gameObject.transform.position;
        m_vertUVs[postShadowVp] = new Vector2(1f, 1f);
        postShadowVp++;

        m_vertPositions[postShadowVp] = endPoint - m_halfPostShadowThickness * sideVec - gameObject.transform.position;
        m_vertUVs[postShadowVp] = new Vector2(0f, 1f);
        postShadowVp++;
    }

    //! Calculate the coordinates of the post
    private void DrawPost()
    {
        // Without a main camera, the post vertices keep their previous values.
        if (Camera.main == null) return;

        Vector3 startPoint = m_positions[m_positions.Length - 1];
        startPoint.y = FloorHeight;

        int postVp = m_positions.Length * 2 + 4;

        // The width follows the camera's right vector, so the post always faces the viewer,
        // billboard-style.
        m_vertPositions[postVp] = startPoint + Camera.main.gameObject.transform.right * m_halfPostThickness - gameObject.transform.position;
        m_vertUVs[postVp] = new Vector2(0f, 0f);
        postVp++;

        m_vertPositions[postVp] = startPoint - Camera.main.gameObject.transform.right * m_halfPostThickness - gameObject.transform.position;
        m_vertUVs[postVp] = new Vector2(1f, 0f);
        postVp++;

        m_vertPositions[postVp] = startPoint + Camera.main.gameObject.transform.right * m_halfPostThickness + new Vector3(0, PostHeight, 0) - gameObject.transform.position;
        m_vertUVs[postVp] = new Vector2(0f, 1f);
        postVp++;

        m_vertPositions[postVp] = startPoint - Camera.main.gameObject.transform.right * m_halfPostThickness + new Vector3(0, PostHeight, 0) - gameObject.transform.position;
        m_vertUVs[postVp] = new Vector2(1f, 1f);
        postVp++;
    }

    private int[] m_ropeTriangles;
    /// <summary>
    /// Each holds four indices, which is one quad as a triangle strip.
    /// </summary>
    private int[] m_postTriangles = new int[4];
    private int[] m_postShadowTriangles = new int[4];
}
