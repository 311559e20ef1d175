using UnityEngine;
using System.Collections;

/// This component attaches to the camera and manages the transitioning between units, rotations, fov.
public class CameraAngleSwitcher : MonoBehaviour {
    
    /// <summary>
    /// Each new transition increments this. A running coroutine stops once the value no longer
    /// matches the id it took, so the latest call wins.
    /// </summary>
    private int m_activeTransition;
    
    private static Quaternion c_cameraBoneRotAdjust = Quaternion.Euler(0, 180, 0);

    //--------------------------------------------------------------------------------
    /// Hunt down a camera shot, like the wideshot and start transitioning to its properties.
    /// <param name="_newShot">Camera game object containing the camera.</param>
    /// <param name="_time">The time it takes to transition to the new shot.</param>
    public void SwitchToNewAngle(Camera _newShot, float _time) {
        // A zero or negative time snaps to the shot at once. The increment also stops any running
        // transition or bone lock.
        if (_time <= 0) {
            ++m_activeTransition;
            transform.rotation = _newShot.transform.rotation;
            transform.position = _newShot.transform.position;
            camera.fieldOfView = _newShot.fieldOfView;
            camera.nearClipPlane = _newShot.nearClipPlane;
            camera.farClipPlane = _newShot.farClipPlane;
            return;
        }
        StartCoroutine(AnimateToNewPosition(_newShot, _time));
    }

    //--------------------------------------------------------------------------------
    /// This camera will be locked the the camera empty in the current cub bind pose for the current.
	/// animation
    public void LockToAnimBonePos(CubUtils _cub, QueuedAnimation _anim) {
        StartCoroutine(RunLockToAnimBonePos(_cub,_anim));
    }
    
    //--------------------------------------------------------------------------------
    /// This coroutine handles the transition between camera shots
    private IEnumerator AnimateToNewPosition(Camera _newShot, float _time) {
        //Grab the current properties of the camera
        Vector3 fromPos = transform.position;
        Quaternion fromRot = transform.rotation;
        float fromFOV = camera.fieldOfView;
        float fromNear = camera.nearClipPlane;
        float fromFar = camera.farClipPlane;

        //Find a unique transation id so we can not collide with other camera transitions in this system.
        int transition = ++m_activeTransition;
        
        //propThrough is a variable for the interpolation value between function before and after values. It animates 0-1.
        float propThrough = 0;
        // Older transitions are already cancelled by the new id. The first blend is applied on the
        // next frame.
        yield return null;
        while (transition == m_activeTransition && propThrough < 1) 
        { 
            //Update the interpolation
            propThrough = Mathf.Min(1,propThrough + Time.deltaTime/_time);
            float revPropThrough = 1-propThrough;
            // This is a cubic Bezier with control values 0, 0.01, 0.99 and 1, so it eases in and
            // out. It gives 0.5 at t = 0.5 and about 0.16 at t = 0.25.
            float blend = 3*revPropThrough*revPropThrough*propThrough*0.01f     //P0-P1
                          +3*revPropThrough*propThrough*propThrough*0.99f       //P1-P2
                          +propThrough*propThrough*propThrough;
            //This is a Bezier curve between points rather tha the standard linear interpolation because that was 
            //looking like a sharp cut.
            
            //Lerp between the functions before and after values 
            transform.rotation = Quaternion.Slerp(fromRot, _newShot.transform.rotation, blend);
            transform.position = Vector3.Lerp(fromPos,_newShot.transform.position, blend);
            
            camera.fieldOfView = Mathf.Lerp(fromFOV, _newShot.fieldOfView, blend);
            camera.nearClipPlane = Mathf.Lerp(fromNear,_newShot.nearClipPlane,blend);
            camera.farClipPlane = Mathf.Lerp(fromFar,_newShot.farClipPlane,blend);
            yield return null;
        }
    }
    
    //--------------------------------------------------------------------------------
    /// The coroutine that moves the camera as the camera appears in the current bind pose
    private IEnumerator RunLockToAnimBonePos(CubUtils _cub, QueuedAnimation _anim) {
        //wait for the animation to start
        while(_anim.state < QueuedAnimState.Playing) {
            yield return null;
        }

        //Register a unique id so we cannot collide with any other camera tansitions in this script.
        int transition = ++m_activeTransition;
        while (transition == m_activeTransition                     // wait for another transition to start 
            && _anim.state < QueuedAnimState.Finished ) {   //wait for the animation end
            //Get the bone position and roatation from the cub.
            Vector3? pos = _cub.GetBonePos(CubUtils.Bone.CameraBone);
            Quaternion? _boneRot = _cub.GetBoneRot(CubUtils.Bone.CameraBone);
            // The bone rotation is combined with a fixed 180-degree turn about Y.
            Quaternion? rot = _boneRot.HasValue ? c_cameraBoneRotAdjust * _boneRot.Value : default(Quaternion?);
            
            //Position the camera relative to the bone using the standard transform component.
            if (pos.HasValue && rot.HasValue) {
                transform.rotation = rot.Value;
                transform.position = pos.Value;                
            }
            yield return null;
        }
    }    
}
