/*
 * Kinds of ball game challenge; Catches is zero, the default.
 */
namespace GameCodeShared
{
	public enum BallGameChallengeType
	{
		Catches,
		NoBounceCatches
	}
}
