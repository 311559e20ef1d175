/*
 * On start, queues five look targets on this object's HeadLookBehaviour. One is at (0, 0, -50),
 * and the other four are 100 units from it along negative and positive x and y.
 */
using UnityEngine;

public class HeadLookTest : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// GetComponent returns null when no HeadLookBehaviour is attached, so the object needs
		// one.
		HeadLookBehaviour Beh = GetComponent<HeadLookBehaviour>();
		
		Beh.AddTarget(new HeadLookBehaviour.Target(0.0f, 2.0f, new Vector3(0.0f, 0.0f, -50.0f), 1, true), false);
		Beh.AddTarget(new HeadLookBehaviour.Target(0.0f, 2.0f, new Vector3(-100, 0.0f, -50.0f), 1, true), false);
		Beh.AddTarget(new HeadLookBehaviour.Target(0.0f, 2.0f, new Vector3(100, 0.0f, -50.0f), 1, true), false);
		Beh.AddTarget(new HeadLookBehaviour.Target(0.0f, 2.0f, new Vector3(0.0f, -100.0f, -50.0f), 1, true), false);
		Beh.AddTarget(new HeadLookBehaviour.Target(0.0f, 2.0f, new Vector3(0.0f, 100.0f, -50.0f), 1, true), false);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
