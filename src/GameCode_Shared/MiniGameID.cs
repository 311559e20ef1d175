namespace GameCodeShared
{
	/// <summary>
	/// Mini-game identifiers, numbered from zero in declaration order.
	/// </summary>
	public enum MiniGameID
	{
		AnimationTest,
		ThrowingGame,
		BattingGame,
		SkippingGame,
		TricksGame,
		AgilityGame,
		PhotoCat
	}
}
