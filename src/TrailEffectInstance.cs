/*
 * Draws a ribbon behind a moving transform. TrailEffectManager calls Init with the parameters, and
 * callers feed matrices through AddTransform into a ring buffer of c_maxTransforms slots. The
 * manager ages every slot each frame. LateUpdate walks the ring from newest to oldest, emits two
 * vertices per live slot with the alpha encoded in the UV v coordinate, and draws them as a
 * triangle strip. The ribbon's width either faces the camera, recomputed each frame, or is fixed
 * when a point is added, using the transform's up axis.
 */
using System.Xml.Serialization;
using UnityEngine;

public class TrailEffectInstance : MonoBehaviour
{
	/// <summary>
	/// Two vertices per ring slot. These arrays are reused every frame, and entries past the
	/// current strip are left stale.
	/// </summary>
	private Vector3[] m_vertices = new Vector3[c_maxTransforms * 2];
	private Vector2[] m_uv = new Vector2[c_maxTransforms * 2];
	public const int c_maxTransforms = 35;
	/// <summary>
	/// Seconds since each slot was written; TrailEffectManager.Update adds deltaTime to every
	/// entry.
	/// </summary>
	internal float[] m_ages = new float[c_maxTransforms];
	internal bool m_alive = true;
	private static int[] s_baseIndices;
	private MeshFilter m_meshFilter;
	private MeshRenderer m_meshRenderer;
	internal Matrix4x4[] m_transforms;
	internal Vector3[] m_positions;
	internal float[] m_fadeInAlphas;
	internal float m_totalDistance = 0.0f;
	internal TrailEffectManager.TrailParameters m_params;
	internal int m_latestTransform = 0;
	internal bool m_new = true;

	/// <summary>
	/// Indices 0 to 69 in order, so a strip of n points only needs the first 2n of them copied.
	/// </summary>
	static TrailEffectInstance()
	{
		s_baseIndices = new int[c_maxTransforms * 2];
		for (int i = 0; i < s_baseIndices.Length; ++i)
			s_baseIndices[i] = i;
	}

	internal void Init(TrailEffectManager.TrailParameters _params)
	{
		m_params = _params;
		m_meshFilter = gameObject.AddComponent<MeshFilter>();
		m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
		if (!_params.CameraAligned)
			m_positions = new Vector3[c_maxTransforms * 2];
		m_transforms = new Matrix4x4[c_maxTransforms];
		m_fadeInAlphas = new float[c_maxTransforms];
		m_latestTransform = 0;
		// Gives the first and last slots an age of int.MaxValue, far past any fade-out, so the
		// LateUpdate walk treats them as dead until they are written.
		m_ages[0] = 2147483647.0f;
		m_ages[c_maxTransforms - 1] = 2147483647.0f;
		
		string shaderName;
		switch (m_params.Blend)
		{
		case TrailEffectManager.TrailParameters.BlendType.Additive:
			shaderName = "Brarato/TrailEffectAdditive";
			break;
		case TrailEffectManager.TrailParameters.BlendType.AlphaBlend:
		case TrailEffectManager.TrailParameters.BlendType.NonPreMultiplied:
			shaderName = "Brarato/TrailEffectAlpha";
			break;
		case TrailEffectManager.TrailParameters.BlendType.Opaque:
			shaderName = "Brarato/TrailEffectOpaque";
			break;
		default:
			shaderName = null;
			break;
		}

		// A blend type that is not listed leaves shaderName null.
		Material mat = new Material(Shader.Find(shaderName));
		Texture2D tex = Rendering.ResTexture2D.Get(m_params.TextureName);
		mat.mainTexture = tex;
		mat.renderQueue = m_params.DrawOrder;
		m_meshRenderer.material = mat;
	}

	public void AddTransform(Matrix4x4 _transform)
	{
		Matrix4x4 newTransformM = _transform;
		if (m_params.CameraSpace)
			newTransformM = Camera.main.worldToCameraMatrix * newTransformM;
		Matrix4x4 oldMatrix = m_transforms[m_latestTransform];
		// A new slot is used only if the point moved more than about 0.032 units (squared 0.001);
		// otherwise the newest slot is overwritten in place.
		if (((Vector3)newTransformM.GetColumn(3) - (Vector3)oldMatrix.GetColumn(3)).sqrMagnitude > 0.001)
			m_latestTransform = (m_latestTransform + 1) % c_maxTransforms;
		m_transforms[m_latestTransform] = newTransformM;

		if (!m_params.CameraAligned)
			CalcObjectAlignedPoints(m_latestTransform);

		m_ages[m_latestTransform] = 0.0f;

		// When slot 2 is filled, slot 1's edge points are recomputed; they were first computed
		// against slot 0, which held no real transform.
		if (m_new && m_latestTransform == 2)
		{
			m_new = false;
			if (!m_params.CameraAligned)
				CalcObjectAlignedPoints(m_latestTransform - 1);
		}

		if (m_params.EndFadeDist > 0.0f)
		{
			float legDist;
			// The first point has no leg behind it. Later points add the distance from the
			// previous slot to the running total.
			if (m_new && m_latestTransform == 1)
				legDist = 0.0f;
			else
			{
				int prevIdx = m_latestTransform == 0 ? c_maxTransforms - 1 :	m_latestTransform - 1;
				legDist = Vector3.Distance(newTransformM.GetColumn(3), m_transforms[prevIdx].GetColumn(3));
			}
			m_totalDistance += legDist;
			// With EndFadeDist 2, a point added after 0.5 units of travel gets 0.25, and points
			// past 2 units get 1.
			m_fadeInAlphas[m_latestTransform] = Mathf.Min(1.0f, m_totalDistance / m_params.EndFadeDist);
		}
		else
			m_fadeInAlphas[m_latestTransform] = 1.0f;
	}

	/// <summary>
	/// Offsets the point by Thickness on both sides, along the cross product of the direction from
	/// the previous slot and the transform's up column.
	/// </summary>
	private void CalcObjectAlignedPoints(int _transformIndex)
	{
		Matrix4x4 newTransform = m_transforms[_transformIndex];
		int prevIndex = _transformIndex - 1;
		prevIndex = prevIndex < 0 ? c_maxTransforms - 1 : prevIndex;
		Vector3 newPos = newTransform.GetColumn(3);
		Vector3 oldPos = m_transforms[prevIndex].GetColumn(3);
		Vector3 prevForward = Vector3.Normalize(newPos - oldPos);
		Vector3 up = newTransform.GetColumn(1);
		Vector3 right = Vector3.Cross(prevForward, up);
		m_positions[_transformIndex * 2] = (Vector3)newTransform.GetColumn(3) + (right * m_params.Thickness);
		m_positions[_transformIndex * 2 + 1] = (Vector3)newTransform.GetColumn(3) - (right * m_params.Thickness);
	}

	internal float GetAlpha(int _transformIdx)
	{
		float alpha = 0.0f;
		float age = m_ages[_transformIdx];
		if (age < m_params.FadeInEnd)
			alpha = Mathf.SmoothStep(0.0f, m_params.FadeInEnd, age);
		else
			alpha = Mathf.Clamp((age - m_params.FadeOutEnd) / (m_params.FadeOutStart - m_params.FadeOutEnd), 0.0f, 1.0f);
		return alpha * m_fadeInAlphas[_transformIdx];
	}

	public void LateUpdate()
	{
		if (m_params == null || Camera.main == null)
			return;

		int vertIdx = 0;
		int layerBaseIdx = vertIdx;
		int numTransforms = 0;
		// The slot before the newest gives the starting direction for the head of the strip.
		int prevIdx = m_latestTransform-1 < 0 ? c_maxTransforms - 1 : m_latestTransform - 1;
		Vector3 prevPos = m_transforms[prevIdx].GetColumn(3);
		if (m_params.CameraSpace)
			prevPos = Camera.main.cameraToWorldMatrix.MultiplyPoint3x4(prevPos);

		Vector3 up = Vector3.up;
		float totalDist = 0.0f;
		// Goes backwards from the newest slot and stops before reaching the slot after it, or
		// earlier at the first expired slot.
		for (int transIdx = m_latestTransform; transIdx != (m_latestTransform + 1) % c_maxTransforms; transIdx = transIdx - 1 < 0 ? c_maxTransforms - 1 : transIdx - 1)
		{
			if (m_ages[transIdx] > m_params.FadeOutEnd)
				break;

			int prevTransIdx = transIdx == 0 ? c_maxTransforms - 1 : transIdx - 1;

			// The slot two after the newest is the final one the loop can visit, which makes it
			// the tail end.
			bool last = (transIdx == (m_latestTransform + 2) % c_maxTransforms);
			last |= m_ages[prevTransIdx] > m_params.FadeOutEnd;
			bool first = transIdx == m_latestTransform;
			float alpha = GetAlpha(transIdx);
			// A second distance fade, measured from the head backwards, so the newest end fades
			// over EndFadeDist.
			if (m_params.EndFadeDist > 0.0f)
			{
				totalDist += Vector3.Distance(m_params.CameraSpace ? Camera.main.cameraToWorldMatrix.MultiplyPoint3x4(m_transforms[transIdx].GetColumn(3)) : (Vector3)m_transforms[transIdx].GetColumn(3), prevPos);
				alpha *= Mathf.Min(1.0f, totalDist / m_params.EndFadeDist);
			}

			Vector3 newPos3, newPos4;
			Vector3 newPos = Vector3.zero;
			if (m_params.CameraAligned)
			{
				Matrix4x4 newTransform = m_transforms[transIdx];
				if (m_params.CameraSpace)
					newTransform = Camera.main.cameraToWorldMatrix * newTransform;
				newPos = newTransform.GetColumn(3);
				Vector3 cameraPos = Camera.main.transform.position;
				Vector3 cameraFwd = Vector3.Normalize(cameraPos - newPos);
				Vector3 prevForward;
				// End points use the single adjacent segment. Interior points use the chord from
				// the newer point to the older neighbour, which smooths bends.
				if (last || first)
					prevForward = Vector3.Normalize(newPos - prevPos);
				else
				{
					Vector3 prevPos4;
					Matrix4x4 prevTransform = m_transforms[prevTransIdx];
					if (m_params.CameraSpace)
						prevTransform = Camera.main.cameraToWorldMatrix * prevTransform;
					prevPos4 = prevTransform.GetColumn(3);
					prevForward = Vector3.Normalize(prevPos4 - prevPos);
				}
				float dot = Vector3.Dot(prevForward, cameraFwd);
				// When the trail runs nearly along the view direction (|dot| ≥ 0.99), the previous
				// side vector is kept, avoiding a degenerate cross product.
				if (System.Math.Abs(dot) < 0.99f)
				{
					Vector3 tempUp = prevForward - cameraFwd * dot;
					Vector3 right = Vector3.Normalize(Vector3.Cross(tempUp, cameraFwd));
					// Flipping toward the previous side vector keeps the ribbon from twisting
					// between neighbouring points.
					up = Vector3.Dot(right, up) < 0.0f ? -right : right;
				}

				newPos3 = newPos + (up * m_params.Thickness);
				newPos4 = newPos - (up * m_params.Thickness);
			}
			else
			{
				newPos3 = m_positions[transIdx * 2];
				newPos4 = m_positions[transIdx * 2 + 1];
				if (m_params.CameraSpace)
				{
					newPos3 = Camera.main.cameraToWorldMatrix.MultiplyPoint3x4(newPos3);
					newPos4 = Camera.main.cameraToWorldMatrix.MultiplyPoint3x4(newPos4);
				}
				newPos = (newPos3 + newPos4) * 0.5f;
			}
			m_vertices[vertIdx] = newPos3;
			// u runs 0 to 1 across the width, and v holds 1 − alpha for the shader.
			m_uv[vertIdx] = new Vector2(0.0f, 1.0f - alpha);
			++vertIdx;

			m_vertices[vertIdx] = newPos4;
			m_uv[vertIdx] = new Vector2(1.0f, 1.0f - alpha);
			++vertIdx;
			++numTransforms;

			if (transIdx != m_latestTransform)
				Debug.DrawLine(prevPos, newPos, Color.red);
			prevPos = newPos;
		}

		m_meshFilter.mesh.vertices = m_vertices;
		m_meshFilter.mesh.uv = m_uv;
		// A new index array each frame; only the first numTransforms*2 vertices form the strip.
		int[] indices = new int[numTransforms * 2];
		System.Array.ConstrainedCopy(s_baseIndices, 0, indices, 0, numTransforms * 2);
		m_meshFilter.mesh.SetTriangleStrip(indices, 0);
	}
}
