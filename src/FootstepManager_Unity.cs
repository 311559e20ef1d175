using UnityEngine;

/// <summary>
/// A script to manage cat footstep data.
/// This was originally designed as a proof-of-concept script that can monitor the position of
/// four nominated objects on a character and run dusting animations where one of these objects is
/// moving down rapidly and updating regularly. This can be used to simulate any appropriate animations.
/// </summary>
public class FootstepManager_Unity : FootstepManager
{
	private Transform[] m_footBones;

	/// <summary>
	/// Both base arrays and this one use index 0 left fore, 1 right fore, 2 left hind, 3 right
	/// hind.
	/// </summary>
	public FootstepManager_Unity() : base()
	{
		m_footBones = new Transform[4];
	}

	public override void RegisterFootstep(GameObject _cat)
	{
		string midpart = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Spine3/";
		string midpart2 = "Bip01/Bip01 Pelvis/";
		m_footBones[0] = _cat.transform.FindChild(midpart + "Bip01 L Clavicle/Bip01 L UpperArm/Bip01 L Forearm/Bip01 L Hand/Bip01 L Finger0");
		m_footBones[1] = _cat.transform.FindChild(midpart + "Bip01 R Clavicle/Bip01 R UpperArm/Bip01 R Forearm/Bip01 R Hand/Bip01 R Finger0");
		m_footBones[2] = _cat.transform.FindChild(midpart2 + "Bip01 L Thigh/Bip01 L Calf/Bip01 L HorseLink/Bip01 L Foot");
		m_footBones[3] = _cat.transform.FindChild(midpart2 + "Bip01 R Thigh/Bip01 R Calf/Bip01 R HorseLink/Bip01 R Foot");

		// A missing bone is only logged and stays null. UpdatePositions then throws on that entry,
		// so all four must resolve first.
		for (uint i = 0; i < 4; ++i)
		{
			if (m_footBones[i] == null)
			{
				Debug.LogError("error mapping bone:" + i);
			}
		}
	}

	protected override void UpdatePositions(GameObject _cub)
	{

		for (uint i = 0; i < 4; ++i)
		{
			// prevprev must take prevpos before prevpos is overwritten, or both would hold the
			// same value.
			m_prevprev[i] = m_prevpos[i];
			m_prevpos[i] = m_footpos[i];
			m_footpos[i] = m_footBones[i].position;
		}
	}

	protected override void ApplyCustomisation(int _which)
	{
		Texture tex = Resources.Load(m_custom[_which].textureName) as Texture;
		if (tex != null)
		{
			// sharedMaterial changes every renderer using that material. The texture is kept if
			// the load fails, but the tint is always applied.
			m_particleSystem.renderer.sharedMaterial.mainTexture = tex;
		}
		m_particleSystem.renderer.sharedMaterial.SetColor("_TintColor", m_custom[_which].colRGB);
	}
}
