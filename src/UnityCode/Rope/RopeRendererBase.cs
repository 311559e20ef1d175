using UnityEngine;

public class RopeRendererBase : MonoBehaviour
{
	public		string		RopeMaterialName = string.Empty;
	public		float		RopeTextureTilingRate = 1.0f;
	public		float		RopeAlpha = 1.0f;
	public		Vector2		RopeUVScroll = Vector2.zero;

	protected	float		m_halfThickness = 0.5f;

	protected MeshFilter	m_meshFilter;				// The backfacing mesh filter for the rope
	protected MeshRenderer	m_meshRenderer;				// The backfacing mesh renderer for the rope

	// Vertex variables for the rope mesh
	protected Vector3[]		m_vertPositions;
	protected Vector3[] 	m_vertNormals;
	protected Vector2[]		m_vertUVs;
	protected int[]			m_vertTriangles;

	protected Vector3[] 	m_positions;

	/// <summary>
	/// Stored as half. For example, setting 0.3 stores 0.15.
	/// </summary>
	public float Thickness
	{
		get { return m_halfThickness * 2.0f; }
		set {  m_halfThickness = value / 2.0f; }
	}

	/// <summary>
	/// Discards the old positions; derived classes rebuild their buffers here.
	/// </summary>
	public virtual void SetNumPositions(int _num)
	{
		m_positions			= new Vector3[_num];
	}

	public void SetPosition(int _index, Vector3 _pos)
	{
		m_positions[_index]	= _pos;
	}

	//-------------------------------------------------------------------------------------------
	// Make sure we have initialized values at awake so it isn't ordering dependent
	public void Awake()
	{
		// Get the backfacing mesh components
		m_meshFilter	= (MeshFilter)gameObject.AddComponent<MeshFilter>();
		m_meshRenderer	= (MeshRenderer)gameObject.AddComponent<MeshRenderer>();

		// Unity 3.0 fix... objects that are constructed on the fly through script 
		// will not inherit the transform of its parent. So we'll set our position to be at the cat here
		GameObject cat	= GameObject.FindGameObjectWithTag( "TheCat" );
		CubUtils cubSlinky = cat.GetComponent<CubUtils>();
		if (cubSlinky != null)
			gameObject.transform.position = cubSlinky.originalCubPos;
	}
}
