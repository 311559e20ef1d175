/*
 * Per-tool effect settings chosen by StrokeAndCleanScript: emitter sets, the looping sound's
 * AudioLibrary name and a coverage-complete threshold.
 */
using UnityEngine;

[System.Serializable]
public class StrokingEffectsSpec
{
	public bool coverageMode;
	public StrokingParticles[] continuousTouchEmitters;
	public StrokingParticles[] continuousTouchMoveEmitters;
	public StrokingParticles[] dumpedTouchEmitterPrefabs;
	public StrokingParticles[] coverageTouchEmitterPrefabs;
	public string soundName;
	public float coverageCompleteThreshold = 0.9f;
}
