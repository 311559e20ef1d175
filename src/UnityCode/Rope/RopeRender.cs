/*
 * Builds a tube mesh along m_positions. SetNumPositions sizes the vertex arrays and fills the
 * fixed triangle list. Update loads the material by name once. From then on, LateUpdate rebuilds
 * each vertex ring every frame from the current positions.
 */
using System;
using UnityEngine;

public class RopeRenderer : RopeRendererBase
{
	/// <summary>
	/// Each ring has 9 vertices: 8 around the rope plus a repeat of the first, so v can run from 0
	/// to 2 across the seam without wrapping back.
	/// </summary>
	const int	c_numSegments = 9;
	private  bool	m_materialsReady = false;

	public void EnsureMaterials()
	{
		if (!m_materialsReady)
		{
			// With an empty name nothing loads and m_materialsReady stays false, so LateUpdate
			// never draws.
			if (RopeMaterialName.Length > 0 )
			{
				m_meshRenderer.material =(Material)Resources.Load("Materials/" + RopeMaterialName,typeof(Material));
				if(m_meshRenderer.material == null)
				{
					Debug.LogError("Could not find material Materials/" + RopeMaterialName);
				}
				// Set even when loading failed, so the lookup is not retried every frame.
				m_materialsReady = true;
			}
		}
	}

	public void Update()
	{
		EnsureMaterials();
	}

	public override void SetNumPositions(int _num)
	{
		// Referesh the vertex and position arrays
		base.SetNumPositions(_num);
		m_vertPositions		= new Vector3[_num * c_numSegments]; 
		m_vertNormals		= new Vector3[_num * c_numSegments];
		m_vertUVs			= new Vector2[_num * c_numSegments];
		// Each gap between positions has 8 quads of 2 triangles with 3 indices each: 5 positions
		// give 45 vertices and 4*8*2*3 = 192 indices.
		m_vertTriangles		= new int[(_num - 1) * 2 * (c_numSegments - 1) * 3];

		int k = 0;
		for( int i = 0; i < _num - 1; i++ )
		{
			// Vertex index is ring*9 + j; each quad joins vertices j and j+1 of ring i to the same
			// pair on ring i+1.
			for( int j = 0; j < c_numSegments - 1; j++ )
			{
				// Triangle 1
				m_vertTriangles[ k++ ] = (i + 1) * c_numSegments + j;
				m_vertTriangles[ k++ ] = (i + 0) * c_numSegments + (j + 1);
				m_vertTriangles[ k++ ] = (i + 0) * c_numSegments + j;

				// Triangle 2
				m_vertTriangles[ k++ ] = (i + 1) * c_numSegments + (j + 1);
				m_vertTriangles[ k++ ] = (i + 0) * c_numSegments + (j + 1);
				m_vertTriangles[ k++ ] = (i + 1) * c_numSegments + j;
			}
		}
	}

	public void LateUpdate()
	{
		// Nothing is drawn until SetNumPositions has sized the arrays and the material step has
		// run.
		if (m_vertPositions == null || !m_materialsReady)
		{
			return;
		}

		DrawRope();
	}

	//-------------------------------------------------------------------------------------------
	// Draw rope mesh
	private void DrawRope()
	{
		if (Camera.main == null)
		{
			return;
		}

		Vector2	UVOffset = new Vector2(Time.timeSinceLevelLoad * RopeUVScroll.x, Time.timeSinceLevelLoad * RopeUVScroll.y);
		// Wraps the scroll offset into [0,1): at 10 s with a scroll of 0.15 the offset is 1.5,
		// which becomes 0.5.
		UVOffset.x -= Mathf.Floor(UVOffset.x);
		UVOffset.y -= Mathf.Floor(UVOffset.y);

		int		i = 0;
		float	Tile	= 0.0f;
		// Mirrors the second point through the first, so the first ring faces along the first
		// segment; this needs at least two positions.
		Vector3 PrevPos			= m_positions[0] + (m_positions[0] - m_positions[1]);
		float	inverseSqrt2	= 1.0f / Mathf.Sqrt(2.0f);
		foreach( Vector3 Pos in m_positions )
		{
			Vector3 dir		= Vector3.Normalize(Pos - PrevPos);
			Vector3 right	= Vector3.Normalize(Vector3.Cross(Vector3.up, dir));
			// The cross product with world up is zero for a vertical segment, so world forward is
			// used instead.
			if (right == Vector3.zero)
			{
				right = Vector3.Normalize(Vector3.Cross(Vector3.forward, dir));
			}
			// Right and dir are unit length and perpendicular, so up is unit length without
			// normalizing.
			Vector3 up		= Vector3.Cross(right, dir);

			// Eight unit directions 45 degrees apart around the segment, used both as vertex
			// offsets and as normals.
			Vector3	P0		= right;
			Vector3 P1		= (up+right) *inverseSqrt2;
			Vector3 P2		= up;
			Vector3 P3		= (up-right) *inverseSqrt2;
			Vector3	P4		= -right;
			Vector3 P5		= (-up-right) *inverseSqrt2;
			Vector3 P6		= -up;
			Vector3 P7		= (-up+right) *inverseSqrt2;
			
			// The object's position is subtracted so the vertices sit around the object's
			// transform.
			m_vertPositions[i]	= Pos + P0 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P0;	m_vertUVs[i]	= new Vector2( Tile, 0.0f ) + UVOffset;		i++;
			m_vertPositions[i]	= Pos + P1 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P1;	m_vertUVs[i]	= new Vector2( Tile, 0.25f ) + UVOffset;	i++;
			m_vertPositions[i]	= Pos + P2 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P2;	m_vertUVs[i]	= new Vector2( Tile, 0.5f ) + UVOffset;		i++;
			m_vertPositions[i]	= Pos + P3 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P3;	m_vertUVs[i]	= new Vector2( Tile, 0.75f ) + UVOffset;	i++;
			m_vertPositions[i]	= Pos + P4 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P4;	m_vertUVs[i]	= new Vector2( Tile, 1.0f ) + UVOffset;		i++;
			m_vertPositions[i]	= Pos + P5 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P5;	m_vertUVs[i]	= new Vector2( Tile, 1.25f ) + UVOffset;	i++;
			m_vertPositions[i]	= Pos + P6 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P6;	m_vertUVs[i]	= new Vector2( Tile, 1.5f ) + UVOffset;		i++;
			m_vertPositions[i]	= Pos + P7 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P7;	m_vertUVs[i]	= new Vector2( Tile, 1.75f ) + UVOffset;	i++;
			m_vertPositions[i]	= Pos + P0 * m_halfThickness - gameObject.transform.position;	m_vertNormals[i]	= P0;	m_vertUVs[i]	= new Vector2( Tile, 2.0f ) + UVOffset;		i++;

			// u advances by the tiling rate per point, so the texture repeats along the rope's
			// length.
			Tile += RopeTextureTilingRate;
			PrevPos = Pos;
		}		

		// Update the mesh
		m_meshFilter.mesh.vertices = m_vertPositions;
		m_meshFilter.mesh.uv = m_vertUVs;
		m_meshFilter.mesh.normals = m_vertNormals;
		m_meshFilter.mesh.triangles = m_vertTriangles;
	}
}
