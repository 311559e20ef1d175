/*
 * Animation sequence states; Finished is zero, so it is the default.
 */
namespace GameCodeShared
{
	public enum AnimSequenceState
	{
		Finished,
		Pending,
		Replaced,
		Playing,
		Looping,
		Frozen
	}
}
