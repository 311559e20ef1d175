using UnityEngine;

///This component attaches to a blank game object not on the camera and
///animates the camera as the camera was animated in XSI. Continutiy of
///animation is very important and I did not want taking control of the
///real camera to allow cutscene to reverse on itself and ensure almost
///complete deterministic animations.
///Since this component inherits from the proxy animating component,
///the proxy becomes the main camera and the dummies create the empty on
///the camera.
public class CameraAnimatingComponent : ProxyAnimatingComponent {
    public Camera m_mainCam;

    //--------------------------------------------------------------------------------
    /// Find proxy and dummies and babysit the camera and empty. There is no
    /// hierarchy relationship.
    public override void Start() {
        base.Start();
        // Set after base.Start.
        m_animSuffix = "_Camera";
        
        m_mainCam = Camera.main;
        // The proxy is null when the scene has no main camera.
        Proxy = m_mainCam ? m_mainCam.gameObject : null;
            
        GameObject d0 = GameObject.Find("CameraAnimationDummy0");
        GameObject d1 = GameObject.Find("CameraAnimationDummy1");
        SetAnimationDummies(d0,d1);
    }

    //--------------------------------------------------------------------------------
    protected void Update() {
        //Make sure the main camera is still the proxy, because the cameras can get replaced
        if (null != Camera.main && Camera.main != m_mainCam) {
            m_mainCam = Camera.main;
            Proxy = m_mainCam ? m_mainCam.gameObject : null;
        }
    }
}
