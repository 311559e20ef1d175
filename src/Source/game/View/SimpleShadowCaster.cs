/*
 * Registers this object's simple shadow with ShadowManager only while SetShadow allows it and its
 * MeshRenderer is enabled, rechecking each Update and calling register or deregister only when
 * that changes.
 */
using UnityEngine;

public class SimpleShadowCaster : MonoBehaviour, ShadowManager.ISimpleCaster
{
	public float size = 30.0f;
	public float heightFadeScale = 1.0f;
	
	private bool m_enabled = true;
	private Renderer m_renderer = null;
	private bool m_shadowRegistered = false;

	// ShadowManager.ISimpleCaster
	public float GetSize()
	{
		return size;
	}
	
	// ShadowManager.ISimpleCaster
	public float GetHeightFadeScale()
	{
		return heightFadeScale;
	}
	
	public void SetShadow(bool _enabled)
	{
		m_enabled = _enabled;
	}
	
	private void UpdateShadowVisibility()
	{
		// The renderer is looked up each frame until one is found; without one, no shadow is
		// registered.
		if (m_renderer == null)
		{
			// MeshRenderer is usually a child component
			m_renderer = GetComponentInChildren<MeshRenderer>();
		}
		
		// Figure our the renderer visibility
		bool rendererVisible = (m_renderer != null) ? m_renderer.enabled : false;
		bool shadowVisible = m_enabled && rendererVisible;
		
		if (shadowVisible != m_shadowRegistered)
		{
			if (shadowVisible)
			{
				ShadowManager.Get.RegisterSimpleShadow(this);
			}
			else
			{
				ShadowManager.Get.DeregisterSimpleShadow(this);
			}
			
			m_shadowRegistered = shadowVisible;
		}
	}
			
	void Update()
	{
		UpdateShadowVisibility();
	}
	
	void OnDestroy()
	{
		// Forcing the shadow off before the update deregisters it if registered, so ShadowManager
		// keeps no destroyed caster.
		SetShadow(false);
		UpdateShadowVisibility();
	}
}
