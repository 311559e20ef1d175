using UnityEngine;

// Shows the cat's collar and pendant: of the models under the cat named CollarModel_* and
// PendantModel_*, only the current one of each is active.
public class CollarSwitcher : MonoBehaviour
{
	private string m_currentCollar;
	private string m_currentPendant;

	public string CurrentCollar
	{
		get { return m_currentCollar; }
		set
		{
			m_currentCollar = value;
			ShowOnly("CollarModel", value);
		}
	}

	public string CurrentPendant
	{
		get { return m_currentPendant; }
		set
		{
			m_currentPendant = value;
			ShowOnly("PendantModel", value);
		}
	}

	private void ShowOnly(string _prefix, string _modelName)
	{
		foreach (Transform model in GetComponentsInChildren<Transform>(true))
		{
			if (model.name.StartsWith(_prefix))
			{
				model.gameObject.active = (model.name == _modelName);
			}
		}
	}
}
