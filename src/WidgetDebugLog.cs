using UnityEngine;

// Errors found while reading the game's data, for the developers.
public static class WidgetDebugLog
{
	public static void AddError(string _message)
	{
		Debug.LogError(_message);
	}
}
