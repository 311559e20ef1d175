using UnityEngine;

// The game's sound effects by name (the SoundEffectClip resources of the loaded groups).
public static class AudioLibrary
{
	public static AudioClip GetClip(string _name)
	{
		return ResSoundEffectClip.Get(_name);
	}
}
