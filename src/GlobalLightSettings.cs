/*
 * Publishes lighting values from this object's light and inspector fields as global shader
 * properties, in edit mode as well as play. Start sends the light colour scaled by intensity, the
 * object's forward direction, six cube-light colours, the pack multipliers and a scaled ambient
 * colour, then records this component as Instance. In the editor, Update resends the same set
 * every frame so inspector edits show at once; elsewhere the values come only from Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GlobalLightSettings : MonoBehaviour
{
    /// <summary>
    /// Assigned at the end of Start, so it is null until a component has started; a later instance
    /// overwrites it.
    /// </summary>
    public static GlobalLightSettings Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Multiplies _XNAAmbient before it is sent as gXNAPreviewAmbient; at its default of zero the
    /// sent ambient is zero.
    /// </summary>
    public float _XNAAmbientScale;
    public float _PackMultiplier = 0.5f;
    public float _UnpackMultiplier = 3.0f;
    public float _FinUnpackMultiplier = 3.5f;
    public float _CubeLightScale = 1.0f;
    public Color _CubePlusX = new Color(0, 0, 0, 0);
    public Color _CubePlusY = new Color(0, 0, 0, 0);
    public Color _CubePlusZ = new Color(0, 0, 0, 0);
    public Color _CubeMinusX = new Color(0, 0, 0, 0);
    public Color _CubeMinusY = new Color(0, 0, 0, 0);
    public Color _CubeMinusZ = new Color(0, 0, 0, 0);
    public Color _XNAAmbient = new Color(0, 0, 0, 0); 
    
    // Use this for initialization
    void Start()
    {
        // RGB of the light times its intensity, with alpha dropped; colour (1,0.5,0) at intensity
        // 2 gives (2,1,0).
        Vector3 colVec = new Vector3(light.color.r, light.color.g, light.color.b) * light.intensity;
        // give it to shaders
        Shader.SetGlobalVector("gMainLightColour", colVec);
        Shader.SetGlobalVector("gMainLightDirection", transform.forward);
        // Plus faces are doubled and scaled by _CubeLightScale; minus faces use -2, so (0.5,0,0,0)
        // at scale 1 arrives as (-1,0,0,0).
        Shader.SetGlobalVector("_CubePlusX", new Vector4(_CubePlusX.r,_CubePlusX.g,_CubePlusX.b,_CubePlusX.a)*2.0f*_CubeLightScale);
        Shader.SetGlobalVector("_CubePlusY", new Vector4(_CubePlusY.r,_CubePlusY.g,_CubePlusY.b,_CubePlusY.a)*2.0f*_CubeLightScale);
        Shader.SetGlobalVector("_CubePlusZ", new Vector4(_CubePlusZ.r,_CubePlusZ.g,_CubePlusZ.b,_CubePlusZ.a)*2.0f*_CubeLightScale);
        Shader.SetGlobalVector("_CubeMinusX", new Vector4(_CubeMinusX.r,_CubeMinusX.g,_CubeMinusX.b,_CubeMinusX.a)*-2.0f*_CubeLightScale);
        Shader.SetGlobalVector("_CubeMinusY", new Vector4(_CubeMinusY.r,_CubeMinusY.g,_CubeMinusY.b,_CubeMinusY.a)*-2.0f*_CubeLightScale);
        Shader.SetGlobalVector("_CubeMinusZ", new Vector4(_CubeMinusZ.r,_CubeMinusZ.g,_CubeMinusZ.b,_CubeMinusZ.a)*-2.0f*_CubeLightScale);
        Shader.SetGlobalFloat("_PackMultiplier",_PackMultiplier);
        Shader.SetGlobalFloat("_UnpackMultiplier",_UnpackMultiplier);
        Shader.SetGlobalFloat("_FinUnpackMultiplier",_FinUnpackMultiplier);
        Shader.SetGlobalVector("gXNAPreviewAmbient", _XNAAmbient * _XNAAmbientScale);
        Instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        // Only the editor refreshes every frame; builds keep the values sent in Start.
        if (Application.isEditor)
        {
            // Repeats Start's block exactly, so a change to one block needs the same change in the
            // other.
            Vector3 colVec = new Vector3(light.color.r, light.color.g, light.color.b) * light.intensity;
            // give it to shaders
            Shader.SetGlobalVector("gMainLightColour", colVec);
            Shader.SetGlobalVector("gMainLightDirection", transform.forward);
            Shader.SetGlobalVector("_CubePlusX", new Vector4(_CubePlusX.r, _CubePlusX.g, _CubePlusX.b, _CubePlusX.a) * 2.0f * _CubeLightScale);
            Shader.SetGlobalVector("_CubePlusY", new Vector4(_CubePlusY.r, _CubePlusY.g, _CubePlusY.b, _CubePlusY.a) * 2.0f * _CubeLightScale);
            Shader.SetGlobalVector("_CubePlusZ", new Vector4(_CubePlusZ.r, _CubePlusZ.g, _CubePlusZ.b, _CubePlusZ.a) * 2.0f * _CubeLightScale);
            Shader.SetGlobalVector("_CubeMinusX", new Vector4(_CubeMinusX.r, _CubeMinusX.g, _CubeMinusX.b, _CubeMinusX.a) * -2.0f * _CubeLightScale);
            Shader.SetGlobalVector("_CubeMinusY", new Vector4(_CubeMinusY.r, _CubeMinusY.g, _CubeMinusY.b, _CubeMinusY.a) * -2.0f * _CubeLightScale);
            Shader.SetGlobalVector("_CubeMinusZ", new Vector4(_CubeMinusZ.r, _CubeMinusZ.g, _CubeMinusZ.b, _CubeMinusZ.a) * -2.0f * _CubeLightScale);
            Shader.SetGlobalFloat("_PackMultiplier", _PackMultiplier);
            Shader.SetGlobalFloat("_UnpackMultiplier", _UnpackMultiplier);
            Shader.SetGlobalFloat("_FinUnpackMultiplier", _FinUnpackMultiplier);
            Shader.SetGlobalVector("gXNAPreviewAmbient", _XNAAmbient * _XNAAmbientScale);
        }
    }
}
