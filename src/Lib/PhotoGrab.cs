/*
 * Passes each camera render pass, and the point after every finished frame, to
 * RenderTargetProcessor.Get so it can grab render targets.
 */
using UnityEngine;
using System.Collections;
using MediaUtils;

public class PhotoGrab : MonoBehaviour
{
	public void Start()
	{
		StartCoroutine(HandleScreenGrab());
	}
	
	// Update is called once per frame
	public void Update () 
	{	
	}
	
	public void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		RenderTargetProcessor.Get.CheckForRenderTargetGrab(source, destination);
	}
	
	/// <summary>
	/// Loops for the component's lifetime, waking once per frame after rendering.
	/// </summary>
	IEnumerator HandleScreenGrab()
	{
		while (true)
		{
			yield return new WaitForEndOfFrame();
			RenderTargetProcessor.Get.CheckForRenderTargetGrabEndOfFrame();
		}
	}
}
