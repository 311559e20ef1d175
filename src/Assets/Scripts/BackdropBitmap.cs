using UnityEngine;

// Sits on a camera and shows an image behind everything that camera sees: the tile studio's snapshot
// camera takes its backdrops from here. The drawing is Unity's (the camera renders it first).
public class BackdropBitmap : MonoBehaviour
{
	public Texture2D image;
}
