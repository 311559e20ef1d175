/*
 * Contract for a tricks game GUI that reports trick results, time left, text and score.
 */
using System;

public interface ITricksGUI
{
	void Init( bool _timed, bool _tutorialMode, bool _debugMode);
	void Advance();
	/// <summary>
	/// Receives a lookup from index to trick, not the sequence itself.
	/// </summary>
	void OnSequenceChanged( Func<int, TrickSequenceElement> _getTrick);
	void OnTrickCorrect( int _newIndex);
	void OnTrickIncorrect( int _newIndex);
	void OnReadyForTrick( Func<int, TrickSequenceElement> _getTrick);
	void OnTimeChanged( float _newTimeLeft);
	void UpdateFailureReason( string _text);
	void UpdateStatusText( string _text);
	void UpdateScore( int _score);
	void FadeAndDestroy( float _fadeTime);
}
