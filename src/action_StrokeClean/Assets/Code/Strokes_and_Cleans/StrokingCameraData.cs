using UnityEngine;

// one step of the camera's move to a stroking position: wait, then glide to a shot camera
[System.Serializable]
public class StrokingCameraData
{
	public float delayTime = 0f;		// seconds to wait before this step starts
	public Camera camera;				// the shot to move to (a camera object in the level, not rendered)
	public float transitionTime = 1f;	// seconds the move to the shot takes
}
