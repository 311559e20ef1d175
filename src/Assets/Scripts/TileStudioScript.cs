/*
 * Runs a scene that shoots a cat model from stored camera positions and saves 173x173 PNG tiles.
 * Awake takes the cat for the saved breed from CatReplacer, falling back to an object named "Cub",
 * and caches its components. Update lets the keys move the main camera, keeps both cameras aimed
 * at the head bone and renders the snapshot camera each frame. DoSnapOne and DoSnapAll start
 * coroutines that, for each TileSettings entry, place the cameras, freeze an animation frame,
 * attach a prop, pick backdrop and overlay textures, render and call SaveSnapshot. m_cub and its
 * cached components are shared state that SnapRoutineAll swaps for each cat type.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One tile to shoot. name is joined to the cat type for the file name, attached is matched against
/// attachNames, and backBitmap and frontBitmap are matched against texture names in the backdrop
/// array.
/// </summary>
[Serializable()]
public struct TileSettings
{
	public string name;
	public Vector3 cameraPos;
	public string animName;
	public float animPos;
	public string attached;
	public string backBitmap;
	public string frontBitmap;
	public bool useOverlay;
}

public class TileStudioScript : MonoBehaviour
{
	private Vector3 m_cameraLook = new Vector3(0,0,10f);
	private GameObject m_cub = null;
	private AnimationQueue m_cubAnims = null;
	private HeadLookBehaviour m_cubHeadLook = null;
	private GameObject m_camera = null;
	private GameObject m_snapCamera = null;
	private ItemAttacher m_attacher = null;
	/// <summary>
	/// The index of a matching name becomes SetAttached's argument, so "toy" gives 3; a name that
	/// is not listed gives 0, which attaches nothing.
	/// </summary>
	private string[] attachNames = new string[4] { "none", "foodbowl", "waterbowl", "toy" };
	private HeadLookBehaviour.Target m_demoHeadLookTarget;
	private HeadLookBehaviour.Target m_rightEyeHeadLookTarget;
	private HeadLookBehaviour.Target m_leftEyeHeadLookTarget;
	QueuedAnimation m_qanim = null;

	public void Awake()
	{
		GameCodeShared.GameController.EnsureGameState();
		CatReplacer cr = CatReplacer.Get();
		if (cr)
			m_cub = cr.GetCat(GameCodeShared.GameState.Cat.Breed);
		if (m_cub == null)
		{
			m_cub = GameObject.Find("Cub");
		}
		m_cubAnims = m_cub.GetComponent<AnimationQueue>();
		m_cubHeadLook = m_cub.GetComponent<HeadLookBehaviour>();
		m_attacher = m_cub.GetComponent<ItemAttacher>();
		m_camera = GameObject.Find("Camera");
		m_snapCamera = GameObject.Find("SnapshotCamera");
		UpdateCameraLookAt(m_camera);
	}
	public void OnDestroy()
	{
	}

	public void Start()
	{
		Utils.MusicPlayer.OnStartScene();

		m_demoHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.0f, 0.0f, Vector3.zero,5), false);
		m_rightEyeHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.5f, 1.5f, Vector3.zero,1), false);
		m_leftEyeHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.5f, 1.5f, Vector3.zero,1), false);
		m_cubHeadLook.NullTarget.MinDuration = 1.5f;
		m_cubHeadLook.NullTarget.RandDuration = 1.5f;
		m_cubHeadLook.NullTarget.SelectionWeight = 1;
	}

	public void Update()
	{
		// The movement speed is 10 units per second, and 50 with either Shift key held.
		CameraControl(10 * Time.deltaTime);
		
		UpdateCameraLookAt(m_camera);

		m_snapCamera.transform.position = m_camera.transform.position;
		UpdateCameraLookAt(m_snapCamera);
		// Making the snapshot target the active RenderTexture is what lets ReadPixels in
		// SaveSnapshot read this camera's image.
		RenderTexture.active = m_snapCamera.camera.targetTexture;
		m_snapCamera.camera.Render();
	}
	private void CameraControl(float _t)
	{
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			_t *= 5;
		if (Input.GetKey(KeyCode.UpArrow))
		{
			m_camera.transform.position += _t * Vector3.up;
		}
		if (Input.GetKey(KeyCode.DownArrow))
		{
			m_camera.transform.position -= _t * Vector3.up;
		}
		if (Input.GetKey(KeyCode.RightArrow))
		{
			m_camera.transform.position += _t * m_camera.transform.TransformDirection(Vector3.right);
		}
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			m_camera.transform.position -= _t * m_camera.transform.TransformDirection(Vector3.right);
		}
		if (Input.GetKey(KeyCode.KeypadPlus))
		{
			m_camera.transform.position += _t * m_camera.transform.TransformDirection(Vector3.forward);
		}
		if (Input.GetKey(KeyCode.KeypadMinus))
		{
			m_camera.transform.position -= _t * m_camera.transform.TransformDirection(Vector3.forward);
		}
	}

	private void UpdateCameraLookAt(GameObject _camera)
	{
		// GetBonePos returns a nullable value; .Value throws if it has none. The head position is
		// also stored in m_cameraLook.
		m_cameraLook = m_cub.GetComponent<CubUtils>().GetBonePos(CubUtils.Bone.Head).Value;
		_camera.transform.rotation = Quaternion.LookRotation( m_cameraLook - _camera.transform.position);
	}

	public void OnChangeAnim(string _name, float _time)
	{
		// This looks up the object named "Cub" again and replaces m_cub with it, rather than using
		// the cat chosen in Awake or SnapRoutineAll.
		m_cub = GameObject.Find("Cub");
		m_cubAnims = m_cub.GetComponent<AnimationQueue>();
		
		// stop from using generic idle:
		m_qanim = m_cubAnims.PlayAnimNow(_name, 0);
		if (m_qanim != null)
		{
			// A speed of 0 holds the pose at this normalized time, where 0 is the start of the
			// clip and 1 is the end.
			m_qanim.normalizedTime = _time;
			m_qanim.speed = 0;
		}
	}
	/// <summary>
	/// Re-applies the frozen time to the last queued animation. SnapRoutineOne calls it one frame
	/// after OnChangeAnim.
	/// </summary>
	public void SetAnimPos(float _time)
	{
		if (m_qanim != null)
		{
			m_qanim.normalizedTime = _time;
			m_qanim.speed = 0;
		}
	}

	/// <summary>
	/// The current item is detached first in every case. A _which of 0, or any value other than 1
	/// to 3, returns after that and leaves the cat empty-handed.
	/// </summary>
	public void SetAttached(int _which)
	{
		m_attacher = m_cub.GetComponent<ItemAttacher>();
		// detach whatever is currently attached, but hide it
		GameObject attachObj = m_attacher.DetachItem();
		MainInteractionProp attachProp;
		if (attachObj != null)
		{
			attachProp = attachObj.GetComponent<MainInteractionProp>();
			attachProp.propVisible = false;
			// The detached prop is hidden and parked at the origin rather than destroyed, so a
			// later call can find it by name again.
			attachObj.transform.position = Vector3.zero;
		}

		// attach newly selected object
		attachObj = null;
		GameCodeShared.UnlockableItemID unlockableItem;
		switch(_which)
		{
		case 1:
			unlockableItem = GameCodeShared.UnlockableItemID.Bowl_Food;
			attachObj = GameObject.Find("Bowl_Food");
			break;
		case 2:
			unlockableItem = GameCodeShared.UnlockableItemID.Bowl_Water;
			attachObj = GameObject.Find("Bowl_Water");
			break;
		case 3:
			unlockableItem = GameCodeShared.UnlockableItemID.Skipping_Basic;
			attachObj = GameObject.Find("Skipping_Basic");
			break;

		default:
			return;

		}
		if (attachObj != null)
		{
			attachProp = attachObj.GetComponent<MainInteractionProp>();
			attachProp.propVisible = true;
			m_attacher.AttachItem(attachObj, unlockableItem);
		}
	}

	/// <summary>
	/// Looks the snapshot camera up by name instead of using m_snapCamera.
	/// </summary>
	public void SetBackdrop(Texture2D _asset)
	{
		GameObject backcam = GameObject.Find("SnapshotCamera");
		BackdropBitmap back = backcam.GetComponent<BackdropBitmap>();
		back.image = _asset;
	}
	public void SetForeground(Texture2D _asset)
	{
	}

	public void DoSnapOne(TileSettings[] _tiles, Texture2D[] _backdrops)
	{
		StartCoroutine(SnapRoutineOne(GameCodeShared.GameState.Cat.Breed,_tiles, _backdrops));
	}
	public void DoSnapAll(TileSettings[] _tiles, Texture2D[] _backdrops)
	{
		StartCoroutine(SnapRoutineAll(_tiles, _backdrops));
	}

	public System.Collections.IEnumerator SnapRoutineAll(TileSettings[] _tiles, Texture2D[] _backdrops)
	{
		// Steps through CatID by integer value, so every value from Cheetah through SandCat is
		// shot in turn.
		GameCodeShared.CatID cattype = GameCodeShared.CatID.Cheetah;
		while (cattype <= GameCodeShared.CatID.SandCat)
		{
			// replace the cat
			CatReplacer cr = CatReplacer.Get();
			m_cub = cr.GetCat(cattype);
			m_cubAnims = m_cub.GetComponent<AnimationQueue>();
			m_cubHeadLook = m_cub.GetComponent<HeadLookBehaviour>();
			m_attacher = m_cub.GetComponent<ItemAttacher>();
			
			// Half a second passes after the swap before shooting, and the nested coroutine
			// finishes all tiles of this cat before the next cat is loaded.
			yield return new WaitForSeconds(.5f);
			yield return StartCoroutine(SnapRoutineOne(cattype,_tiles, _backdrops));
			cattype = (GameCodeShared.CatID)( (int)cattype + 1);
		}
	}

	public System.Collections.IEnumerator SnapRoutineOne(GameCodeShared.CatID _cattype, TileSettings[] _tiles, Texture2D[] _backdrops)
	{
		BackdropBitmap bgScript1 = m_snapCamera.GetComponent<BackdropBitmap>();

		foreach (TileSettings tile in _tiles)
		{
			// position the camera
			m_snapCamera.transform.position = tile.cameraPos;
			UpdateCameraLookAt(m_snapCamera);
			m_camera.transform.position = tile.cameraPos;
			UpdateCameraLookAt(m_camera);

			// play the anim
			OnChangeAnim(tile.animName, tile.animPos);

			// select the attachment
			int selAttach = 0;
			for (int i = 0; i < attachNames.Length; i++)
			{
				if (attachNames[i] == tile.attached)
				{
					selAttach = i;
					break;
				}
			}
			SetAttached(selAttach);
			
			// select the bitmaps
			Texture2D overlay = null;
			// If no texture matches backBitmap, the previous tile's backdrop stays; an unmatched
			// frontBitmap leaves overlay null.
			for (int i = 0; i < _backdrops.Length; i++)
			{
				if (_backdrops[i].name == tile.backBitmap)
				{
					bgScript1.image = _backdrops[i];
				}
				if (_backdrops[i].name == tile.frontBitmap)
					overlay = _backdrops[i];
			}

			// Order per tile: wait a frame, re-apply the pose, wait 0.15 s, render, wait a frame,
			// then read the pixels.
			yield return null;
			SetAnimPos(tile.animPos);
			yield return new WaitForSeconds(.15f);
			RenderTexture.active = m_snapCamera.camera.targetTexture;
			m_snapCamera.camera.Render();
			yield return null;
			// For cat type Cheetah and tile name "sit" the file is "Cheetah_sit.png".
			SaveSnapshot(_cattype.ToString()+"_"+tile.name, overlay, tile.useOverlay);
		}

		// unattach
		SetAttached(0);
	}

	public void SaveSnapshot(string _name, Texture2D _overlay, bool _doOverlay)
	{
		// Copies the 173x173 block at offset (41,41) of the active RenderTexture, which
		// SnapRoutineOne set to the snapshot camera's target.
		Texture2D snapshot = new Texture2D(173, 173, TextureFormat.RGB24, false);
		snapshot.ReadPixels( new Rect(41, 41, 173, 173), 0, 0);
		snapshot.Apply();
		if (_doOverlay)
		{
			Color[] cargo = snapshot.GetPixels();
			Color[] back = _overlay.GetPixels();
			Color[] final = new Color[cargo.Length];
			Dbg.Log(string.Format("image has {0} pixels, overlay {1} has {2}",cargo.Length,_overlay.name,back.Length));
			for (int i = 0; i < cargo.Length; i++)
			{
				// Blends by the overlay's alpha: alpha 1 shows the overlay pixel, 0 keeps the
				// render, and 0.5 mixes them evenly. The overlay is indexed by the same i, so it
				// needs at least 173*173 pixels.
				final[i] = Color.Lerp(cargo[i], back[i], back[i].a);
			}
			snapshot.SetPixels(final);
		}
		byte[] picBytes = snapshot.EncodeToPNG();
		Destroy(snapshot);

		// save file
		string save_path = Application.dataPath + "/../Tiles/" + _name + ".png";
		File.WriteAllBytes(save_path, picBytes);
		Dbg.Log(save_path);
	}
}
