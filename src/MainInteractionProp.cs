/*
 * Shows or hides a prop by toggling the first MeshRenderer found on the object or its children.
 * AnimateOff is a coroutine that slides a visible prop down over about 0.4 seconds. It then
 * restores the prop's start position and rotation and hides it.
 */
using UnityEngine;
using System.Collections;

public class MainInteractionProp : MonoBehaviour {

    private Renderer m_myActualRenderer = null;

    public void Awake() {
        m_myActualRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
        propVisible = false; //- Should already start at 0
    }

    /// <summary>
    /// With no renderer found, the prop reads as hidden and writes are ignored.
    /// </summary>
    public bool propVisible {
        get {
            if (m_myActualRenderer != null)
            {
                return m_myActualRenderer.enabled;    
            } else
            {
                return (false);
            }
            // Invalid prop has been found.
        }
        set {
            if (m_myActualRenderer != null)
            {
                m_myActualRenderer.enabled = value;
            } // Invalid prop has been found, won't happen.
        }
    }

    public IEnumerator AnimateOff() {
        // An already hidden prop is left unmoved.
        if (!propVisible)
        {
            yield break;
        }

        Vector3 startingPos = transform.position;
        Quaternion startingRot = transform.rotation;

        const float animDuration = 0.4f;
        float timeElapsed = 0.0f;

        while (timeElapsed <= animDuration)
        {
            yield return null;
            timeElapsed += Time.deltaTime;

            // The drop grows linearly with elapsed time: at 0.2 seconds the prop is 6 units below
            // its start.
            transform.position = new Vector3(startingPos.x, startingPos.y - (timeElapsed/animDuration)*12, startingPos.z);
        }
        
        yield return null;
        
        // Snap back the prop
        transform.position = startingPos;
        transform.rotation = startingRot;
        
        propVisible = false;
    }
}
