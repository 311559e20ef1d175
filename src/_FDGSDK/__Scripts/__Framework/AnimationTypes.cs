using System.Xml.Serialization;
using UnityEngine;
using GameCodeShared;

public enum QueuedAnimState
{
	Pending,
	Playing,
	Finished,
	Disposable,
	Trashed,
	Invalid
}
