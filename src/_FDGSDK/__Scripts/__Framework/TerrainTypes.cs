using System.Xml.Serialization;

public struct TileSettings
{
	public string name;
	public string animName;
	public float animPos;
	public string attached;
    public UnityEngine.Vector3 cameraPos;
	public string backBitmap;
	public string frontBitmap;
	public bool useOverlay;
}
