namespace Utils
{
	// Whether the player allows the game to vibrate the device.
	public static class VibrationState
	{
		public static bool Allowed { get; set; }
	}
}
