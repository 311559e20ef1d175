/*
 * Serializable footstep settings: environment name, particle count factor, material and texture
 * names, colour.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

#pragma warning disable 0414, 0219

[System.Serializable]
public struct CustomFootstepData
{
	public string envName;
	public float numParticlesFactor;
	public string materialName;
	public string textureName;
	public Color colRGB;
}
