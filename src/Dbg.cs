using UnityEngine;

// The game's debug log: everything goes to Unity's log.
public static class Dbg
{
	public static void Log(object _message)
	{
		Debug.Log(_message);
	}

	public static void Trace(object _message)
	{
		Debug.Log(_message);
	}
}
