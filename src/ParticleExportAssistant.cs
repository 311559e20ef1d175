/*
 * Holds particle emitter settings as public inspector fields; the class has no behaviour of its
 * own.
 */
using UnityEngine;

public class ParticleExportAssistant : MonoBehaviour {

    public bool OneShot = false;
    public float MinEmitterRange=0;
    public Vector3 Ellipsoid=new Vector3();
    public float AngularVelocity=0;
    public Vector3 TangentVelocity = new Vector3();
    public int doubleRenderDrawOrder = -1;

}
