/*
 * XP reward kinds; MAX equals the number of kinds, five.
 */
namespace GameCodeShared
{
	public enum XPRewardType
	{
		FreePlay,
		Stroke,
		Clean,
		Feed,
		Water,
		MAX
	}
}
