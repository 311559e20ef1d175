/*
 * Read-only description of a challenge: its game, play item, optional environment, text and image
 * names, tutorial settings and three tier rewards.
 */
namespace GameCodeShared
{
	public interface IChallengeSetup
	{
		ChallengeID ID { get; }
		MiniGameID Game { get; }
		UnlockableItemID PlayItem { get; }
		UnlockableItemID? Environment { get; }
		string Name { get; }
		string Description { get; }
		string ImageName { get; }
		
		bool UseTutorialGUI { get; }
		string TutorialHelp { get; }
		string TutorialImage { get; }
		
		ChallengeReward BronzeReward { get; }
		ChallengeReward SilverReward { get; }
		ChallengeReward GoldReward { get; }	
	}
}
