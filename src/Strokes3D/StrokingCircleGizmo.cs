/*
 * Shows an editor icon at this object while its assigned parent stroke is enabled.
 */
using UnityEngine;

public class StrokingCircleGizmo : MonoBehaviour {

	public StrokingComponent parentStroke;
	public int indexInStroke;

	public void OnDrawGizmos () {
		if ((parentStroke != null)  &&  parentStroke.enabled) {
			Gizmos.DrawIcon (transform.position, "SmallGreenSquare.png");
		}
	}
}
