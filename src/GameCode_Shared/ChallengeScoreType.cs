/*
 * Units a challenge score is counted in; Points is the default.
 */
namespace GameCodeShared
{
	public enum ChallengeScoreType
	{
		Points,
		ShortDistanceUnits,
		LongDistanceUnits
	}
}
