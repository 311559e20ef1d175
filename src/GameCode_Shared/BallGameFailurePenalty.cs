/*
 * Penalties for ball game failure; NoPenalty is zero, the default.
 */
namespace GameCodeShared
{
	public enum BallGameFailurePenalty
	{
		NoPenalty,
		IncrementRequiredCount
	}
}
