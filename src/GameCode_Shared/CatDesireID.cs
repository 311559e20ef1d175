/*
 * Cat desires numbered 0 to 4; NumDesires equals their count, 5.
 */
namespace GameCodeShared
{
	public enum CatDesireID
	{
		Thirst = 0,
		Hunger = 1,
		Dirtiness = 2,
		Affection = 3,
		Playfulness = 4,
		NumDesires
	}
}
