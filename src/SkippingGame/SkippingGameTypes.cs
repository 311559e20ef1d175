/*
 * States for the skipping game's cat, rope and challenge, plus bonus visibility and jump request
 * kinds.
 */
using System.Xml.Serialization;

namespace SkippingGame
{
	public enum CatState
	{
		Starting,
		Idle,
		Crouching,
		Jumping,
		LandRecover,
		LandTrip,
		Tripping
	}

	public enum RopeState
	{
		Deploying,
		Snagged,
		ChallengeCountDown,
		Starting,
		Running,
		Stopping,
		Stopped
	}
	
	/// <summary>
	/// Internal, as no access modifier is given.
	/// </summary>
	enum BonusVisiblity
	{
		None,
		Visible,
		FlashOn,
		FlashOff
	}

	enum JumpRequest
	{
		None,
		Low,
		High
	}
	
	enum ChallengeState
	{
		None,
		Waiting,
		Playing,
		Finishing,
		Finished
	}
}
