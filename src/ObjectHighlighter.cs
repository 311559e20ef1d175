using UnityEngine;

/// <summary>
/// Carries a single EffectLevel value that starts at zero.
/// </summary>
public class ObjectHighlighter : MonoBehaviour
{
    public float EffectLevel=0f;

	// Use this for initialization
	void Awake ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        
	}
}
