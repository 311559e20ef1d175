/*
 * Plays flipbook animations by swapping a material's main texture. Awake handles each
 * TexAnimation: it takes the first child renderer whose material name contains MaterialName, loads
 * NumTextures textures from Resources and shows frame 0. Update adds frame time and advances each
 * animation whose material was found. SaveData writes C# source lines that rebuild the Animations
 * array with the same settings.
 */
using System;
using System.IO;
using UnityEngine;

public class TextureAnimator : MonoBehaviour
{
	[Serializable]
	public class TexAnimation
	{
		public float FrameLength = 1.0f;
		public int CurrentIndex = 0;
		public string MaterialName = string.Empty;
		public string UnityTexturePath = string.Empty;
		public string BaseTextureName = string.Empty;
		public int NumTextures = 1;
		[NonSerialized]
		internal Texture[] m_textures;
		[NonSerialized]
		internal Material m_material;
		[NonSerialized]
		internal float m_timeRemainder = 0.0f;

		public TexAnimation()
		{
		}

		public TexAnimation(float _frameLength, string _materialName, string _baseTextureName, int _numTextures, int _currentIndex)
		{
			FrameLength = _frameLength;
			MaterialName = _materialName;
			BaseTextureName = _baseTextureName;
			NumTextures = _numTextures;
			CurrentIndex = _currentIndex;
		}
	}
	public TexAnimation[] Animations;
	
	// Use this for initialization
	void Awake()
	{
		foreach( TexAnimation a in Animations )
		{
			// Look for a material with the correct name
			foreach( Renderer r in gameObject.GetComponentsInChildren<Renderer>())
			{
				// r.material returns the renderer's own material instance, so only that renderer's
				// texture changes. The first name match wins.
				if( r.material.name.Contains( a.MaterialName ))
				{
					a.m_material = r.material;
					break;
				}
			}
			
			// Load the textures
			a.m_textures = new Texture[a.NumTextures];
			
			for( int i = 0; i < a.NumTextures; i ++ )
			{
				// For path "FX", base "Water" and i = 3 this loads "FX/Water3". A missing frame
				// leaves a null slot, which blanks the texture when that frame is shown.
				string path = string.Format( "{0}/{1}{2}", a.UnityTexturePath, a.BaseTextureName, i );
				Texture t = Resources.Load( path, typeof(Texture)) as Texture;
				if( t == null )
				{
					Debug.LogError( "Falied to find texture " + path );
				}
				else
				{
					a.m_textures[i] = t;
				}
			}
			
			if( a.m_material != null )
			{
				a.m_material.mainTexture = a.m_textures[0];
			}
			else
			{
				Debug.LogError( "Failed to find material: " + a.MaterialName );
			}
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		foreach( TexAnimation a in Animations )
		{
			if( a.m_material == null )
			{
				continue;
			}
			
			// Increment the timer
			a.m_timeRemainder += Time.deltaTime;

			// A while loop, so a long frame can advance several frames. FrameLength 0.1 with 0.25
			// s banked advances two frames and keeps 0.05.
			while( a.m_timeRemainder > a.FrameLength )
			{
				a.m_timeRemainder -= a.FrameLength;

				// Wraps back to frame 0 after frame NumTextures-1.
				a.CurrentIndex = ( a.CurrentIndex + 1 ) % a.NumTextures;
				
				// Set the new texture
				a.m_material.mainTexture = a.m_textures[a.CurrentIndex];
			}
		}
	}

	public void SaveData(StreamWriter _sw, string _varname)
	{
		_sw.WriteLine("			{0}.Animations = new TextureAnimator.TexAnimation[{1}];", _varname, Animations.Length);
		for (int i = 0; i < Animations.Length; i++)
		{
			// The invariant culture keeps "." as the decimal separator, so the generated float
			// literal compiles in any locale.
			_sw.WriteLine("			{0}.Animations[{1}] = new TextureAnimator.TexAnimation({2}f,\"{3}\",\"{4}\",{5},{6});", _varname, i
				, Animations[i].FrameLength.ToString(System.Globalization.CultureInfo.InvariantCulture), Animations[i].MaterialName, Animations[i].BaseTextureName
				, Animations[i].NumTextures, Animations[i].CurrentIndex);
			_sw.WriteLine("			{0}.Animations[{1}].UnityTexturePath = \"{2}\";", _varname, i, Animations[i].UnityTexturePath);
		}
	}
}
