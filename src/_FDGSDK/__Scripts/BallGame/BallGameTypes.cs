/*
 * Ball game challenge states and a struct of throw parameters.
 */
namespace BallGame
{
	public enum BallGameChallengeState
	{
		WaitingForCat,
		WaitingForCountDown,
		Running,
		Finished
	}
	
	public struct ThrowParams
	{
		public float m_aim;
		public float m_speedProp;
		public float m_angleProp;
	}
}
