using GameCodeShared;
using UnityEngine;

/// <summary>
/// Extended proxy animation to allow setting the item proxy as the object reference
/// </summary>
public class ItemAnimatingComponent : ProxyAnimatingComponent
{
	public void Awake()
	{
		// The dummies are found by name, so the scene needs ItemAnimationDummy0 and
		// ItemAnimationDummy1. A missing one is passed as null.
		m_animSuffix = "_Item";
		GameObject dummy0 = GameObject.Find("ItemAnimationDummy0");
		GameObject dummy1 = GameObject.Find("ItemAnimationDummy1");
		SetAnimationDummies(dummy0, dummy1);
	}
	
	public void SetItem(GameObject _item)
	{
		Proxy = _item;
	}
}
