using UnityEngine;
using GameCodeShared;

// A level may hold one of these to show the player's own cat and environment: its children are the
// cat models, each named after its breed (CatID), and the backdrops, each named after its environment
// (UnlockableItemID Environment_*). Only the chosen one of each is active. Levels without one use "Cub".
public class CatReplacer : MonoBehaviour
{
	private const string c_backdropPrefix = "Environment_";
	private const string c_catName = "Cub";

	// the cat model shown now (named "Cub" while it is) and its breed
	private GameObject m_cat;
	private string m_catBreed;

	// the one in the level, or null when the level has none
	public static CatReplacer Get()
	{
		return (CatReplacer)Object.FindObjectOfType(typeof(CatReplacer));
	}

	// show the cat of the given breed, named "Cub" as the scripts look it up, and hide the others; null if
	// there is no model for that breed
	public GameObject GetCat(CatID _breed)
	{
		if (m_cat != null)
		{
			m_cat.name = m_catBreed;
		}

		GameObject cat = null;
		foreach (Transform child in transform)
		{
			if (System.Enum.IsDefined(typeof(CatID), child.name))
			{
				bool chosen = (child.name == _breed.ToString());
				child.gameObject.SetActiveRecursively(chosen);
				if (chosen)
				{
					cat = child.gameObject;
				}
			}
		}

		if (cat == null)
		{
			Debug.LogWarning("CatReplacer: no cat model " + _breed);
		}
		else
		{
			m_catBreed = cat.name;
			cat.name = c_catName;
		}
		m_cat = cat;

		return cat;
	}

	// show the backdrop of the given environment and hide the other backdrops; with no backdrop for it,
	// the backdrops are left as the level has them
	public void ChangeBackdrop(UnlockableItemID _environment)
	{
		Transform backdrop = transform.Find(_environment.ToString());
		if (backdrop == null || !backdrop.name.StartsWith(c_backdropPrefix))
		{
			return;
		}

		foreach (Transform child in transform)
		{
			if (child.name.StartsWith(c_backdropPrefix))
			{
				child.gameObject.SetActiveRecursively(child == backdrop);
			}
		}
	}
}
