using System.Xml.Serialization;
using UnityEngine;
using GameCodeShared;

public enum QueuedAnimState
{
	Pending,
	Playing,
	Finished,
	Disposable = Finished,	// a finished animation's state is gone: it is disposable and trashed at once
	Trashed = Finished,
	/// <summary>
	/// Disposable and Trashed equal Finished, so Invalid is 3.
	/// </summary>
	Invalid
}
