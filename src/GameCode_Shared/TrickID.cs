/*
 * Trick identifiers numbered from zero in declaration order, Jump being zero and the default.
 */
namespace GameCodeShared
{
	public enum TrickID
	{
		Jump,
		HighJump,
		Backflip,
		Peekaboo,
		PlayDead,
		RollOverRight,
		RollOverLeft,
		SpinJump,
		SpinningTop,
		Ballerina,
		RussianDance,
		Sit,
		SpinOnBum,
		SpinJumpRight,
		SpinJumpLeft,
		SittingJump,
		BallerinaDummy,	// dummy only.
		SequenceStart,	// dummy only.
	}
}
