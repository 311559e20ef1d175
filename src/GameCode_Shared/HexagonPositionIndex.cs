namespace GameCodeShared
{
	// The ball game cat's positions: 0 in front of the player, 1 to 6 the corners of the hexagon, 7 its centre
	public enum HexagonPositionIndex
	{
		MIN = 0,
		MAX = 7
	}
}
