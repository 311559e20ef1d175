using UnityEngine;

// Lighting settings

// your scene needs a directional light like this,
// which sets the global vector variables which
// the XNA preview shaders will read
[ExecuteInEditMode]
public class XNAPreviewLightSettings : MonoBehaviour {
    public enum LightIndex{
        One = 0,
        Two = 1,
        Three = 2
    };
    
    public LightIndex Light;
    
	// Use this for initialization
	void Start () {
		// Colour is scaled by intensity: (1, 0.5, 0) at intensity 2 gives (2, 1, 0).
		Vector3 colour = new Vector3( light.color.r, light.color.g, light.color.b) * light.intensity;
		// Negated forward points toward the light; the Vector4 gets w = 0.
		Vector4 direction = -transform.forward;
		
		if( Light == LightIndex.One)
		{
			Shader.SetGlobalVector( "gXNAPreview1Colour", colour);
			Shader.SetGlobalVector( "gXNAPreview1Direction", direction);
		}
		else if( Light == LightIndex.Two)
		{
			Shader.SetGlobalVector( "gXNAPreview2Colour", colour);
			Shader.SetGlobalVector( "gXNAPreview2Direction", direction);
		}
		else
		{
			// Any value other than One or Two, including Three, writes the third light.
			Shader.SetGlobalVector( "gXNAPreview3Colour", colour);
			Shader.SetGlobalVector( "gXNAPreview3Direction", direction);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// only update in editor
		if( Application.isEditor)
		{
			// Outside the editor, values from Start are never refreshed.
			Vector3 colour = new Vector3( light.color.r, light.color.g, light.color.b) * light.intensity;
			Vector4 direction = -transform.forward;
			
			if( Light == LightIndex.One)
			{
				Shader.SetGlobalVector( "gXNAPreview1Colour", colour);
				Shader.SetGlobalVector( "gXNAPreview1Direction", direction);
			}
			else if( Light == LightIndex.Two)
			{
				Shader.SetGlobalVector( "gXNAPreview2Colour", colour);
				Shader.SetGlobalVector( "gXNAPreview2Direction", direction);
			}
			else
			{
				Shader.SetGlobalVector( "gXNAPreview3Colour", colour);
				Shader.SetGlobalVector( "gXNAPreview3Direction", direction);
			}
		}
	}
}
