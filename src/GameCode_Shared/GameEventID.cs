/*
 * Game event identifiers, numbered in declaration order from zero.
 */
namespace GameCodeShared
{
	public enum GameEventID
	{
		UpdateRequired,
		IntroSceneStarted,
		ChallengeEnd,
		ChallengeGold,
		ChallengeSilver,
		ChallengeBronze
	}
}
