/*
 * Numbers each achievement explicitly from 1 to 15, so no achievement has the default value zero.
 */
namespace GameCodeShared
{
	public enum AchievementID
	{
		AFriendForLife = 1,
		FirstContact = 2,
		CatchMeIfYouCan = 3,
		AnimalCarer = 4,
		AGreatStart = 5,
		PiecesofFlair = 6,
		HitTheSurf = 7,
		Archaeologist = 8,
		UnderTheFallingBlossom = 9,
		TheHillsAreAlive = 10,
		Mountaineer = 11,
		TreasureHunter = 12,
		Champion = 13,
		TheRingMaster = 14,
		WildlifeGuru = 15,
	}
}
