using UnityEngine;
using GameCodeShared;

/// <summary>
/// I would rather do this with a ScriptableObject but then it'd be 
/// editor-specific code...not really sure how to do it, actually
/// </summary>
public class TricksGrabbableData
{
    public enum GrabLocation
    {
        None,
        Left,
        Right,
        Up
    }
	
	public GrabLocation Location { get; private set;}
	public uint GoldBonus { get; private set;}
	public float TimeBonus { get; private set;}
	public float TimeToCollect { get; private set;}

    /// <summary>
    /// _timeLeft is stored as TimeToCollect. The setters are private, so the values set here never
    /// change afterwards.
    /// </summary>
    public TricksGrabbableData(GrabLocation _location, float _timeLeft, uint _goldBonus, float _timeBonus)
    {
		this.Location = _location;
        TimeToCollect = _timeLeft;
		GoldBonus = _goldBonus;
		TimeBonus = _timeBonus;
    }
}
