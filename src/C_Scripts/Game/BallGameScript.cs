using UnityEngine;
using Utils;
using GameCodeShared;
using BallGame;
using System;
using System.Reflection;

public class BallGameScript : MonoBehaviour
{
	GameObject m_cub;
	GameObject m_thrownItem;
    GameObject m_camera;

    ThrowingGame m_throwingGame;

    HeadLookBehaviour.Target m_ballTarget;
    HeadLookBehaviour.Target m_playerTarget;

    bool m_usingDisc;
	/// <summary>
	/// -1 means no item of this type has been picked yet. NextItem treats it as 0.
	/// </summary>
	int m_discIdx = -1;
	int m_ballIdx = -1;

    Vector3 m_initialCameraTgt, m_secondaryCameraTgt;
    float m_cameraFollowBall, m_cameraFollowCat;

    public GameObject m_kickParticles;

	public static UnlockableItemID s_startingItem = UnlockableItemID.SmallBall_CricketRed;

	BallGame.GameSetup[] m_gameSetups;
	public GameObject m_happyPFX;

	/// <summary>
	/// Looks the ID up among the loaded setups. An unloaded ball or disc ID falls back to the first
	/// loaded item of the same type. Any other ID returns false and changes nothing.
	/// </summary>
	bool ChangeToThrownItem(UnlockableItemID _itemID)
	{
		for(int i=0;i<m_gameSetups.Length;++i)
		{
			BallGame.GameSetup setup = m_gameSetups[i];
			if(setup != null && setup.m_gameObject != null  &&  setup.m_unlockableID == _itemID)
			{
				return ChangeToThrownItem(i);
			}
		}
		if(_itemID >= IDs.FirstSmallBall && _itemID <= IDs.LastSmallBall)
		{
			m_usingDisc = false;
			m_ballIdx = -1;
			return NextItem(true);
		}
		if(_itemID >= IDs.FirstFlyingDisc && _itemID <= IDs.LastFlyingDisc)
		{
			m_usingDisc = true;
			m_discIdx = -1;
			return NextItem(true);
		}
		return false;
	}

	/// <summary>
	/// Out-of-range indices, including -1, return false. ChangeItemType relies on this when no
	/// index of a type was stored yet.
	/// </summary>
	bool ChangeToThrownItem(int _idx)
	{
		if(m_throwingGame == null || m_gameSetups == null || _idx < 0 || _idx >= m_gameSetups.Length)
		{
			return false;
		}

		BallGame.GameSetup setup = m_gameSetups[_idx];
		if(setup != null && setup.m_gameObject != null)
		{
			ThrownObjectParams p = setup.m_gameObject.GetComponent<ThrownObjectParams>();
			if(p != null)
			{
				Vector3 hidePos = new Vector3(0f, -100000f, 0f);
				// Every setup is hidden before the chosen one is shown, so only one thrown item is
				// visible.
				foreach(BallGame.GameSetup other in m_gameSetups)
				{
					if(other != null && other.m_gameObject != null)
					{
						other.m_gameObject.active = false;

						// eh - for reasons I can't fathom, it appears that using ExtensionFunctions.EnableRender 
						// doesn't always set the hidden items invisible, hence the additional position-sounding hack
						other.m_gameObject.transform.position = hidePos;
						GameCodeShared.ExtensionFunctions.EnableRender(other.m_gameObject, false);
					}
				}

				setup.m_gameObject.active = true;
				m_usingDisc = p.m_flyingDisc;							// prevent the custom changing us back to random
				m_thrownItem = setup.m_gameObject;
				m_throwingGame.BallTransform = m_thrownItem.transform;
				m_thrownItem.active = true;
				GameCodeShared.ExtensionFunctions.EnableRender(m_thrownItem, true);

				// don't want to use a shared audio source - items must have their own,
				// which they will when Unity supports this feature with prefabs
				if(m_thrownItem.audio == null)
				{
					var thrownAudio = m_thrownItem.AddComponent<AudioSource>();
					thrownAudio.rolloffMode = AudioRolloffMode.Linear;
					thrownAudio.dopplerLevel = 0f;
					thrownAudio.playOnAwake = false;
					thrownAudio.minDistance = 0f;
					thrownAudio.maxDistance = 2500f;
				}
				
				m_throwingGame.SetThrownObjParams(m_thrownItem, p);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks at most N entries, starting one step past the remembered index and wrapping. With N=5
	/// and an index of -1, it checks 1,2,3,4 and then 0. Decrementing adds N-1, so from 0 it goes
	/// to 4.
	/// </summary>
	bool NextItem(bool _incrementing)
	{
		if(m_throwingGame != null && m_gameSetups != null && m_gameSetups.Length > 0)
		{
			int N = m_gameSetups.Length;
			int tries = N;

			int idx = m_usingDisc ? m_discIdx : m_ballIdx;
			if(idx < 0) idx = 0;
			int increment = _incrementing ? 1 : N-1;			// to avoid negatives with modulo
			while(tries-- > 0)
			{
				idx = (idx + increment) % N;

				BallGame.GameSetup setup = m_gameSetups[idx];
				if(setup != null && setup.m_gameObject != null)
				{
					ThrownObjectParams thrownItem = setup.m_gameObject.GetComponent<ThrownObjectParams>();
					// Relies on m_flyingDisc having been set from the ID range in
					// PopulateGameSetup.
					if(thrownItem != null && thrownItem.m_flyingDisc == m_usingDisc)
					{
						if(m_usingDisc)
							m_discIdx = idx;
						else
							m_ballIdx = idx;

						ChangeToThrownItem(idx);
						return true;
					}
				}
			} 
		}
		return false;
	}

	/// <summary>
	/// Switches between ball and disc. If the other type has no usable item, it restores the
	/// previous type. Returns false only when neither type yields an item.
	/// </summary>
	bool ChangeItemType()
	{
		if(m_throwingGame == null || m_gameSetups == null)
		{
			return false;
		}
	
		m_usingDisc = !m_usingDisc;

		// now see if we can set to the last index of this type
		int idx = m_usingDisc ? m_discIdx : m_ballIdx;
		if(!ChangeToThrownItem(idx))
		{
			// no index previously set - pick next item forwards
			if(!NextItem(true))
			{
				// couldn't find a valid object
				// switch back
				m_usingDisc = !m_usingDisc;
				idx = m_usingDisc ? m_discIdx : m_ballIdx;
				if(!ChangeToThrownItem(idx))
				{
					if(!NextItem(true))
					{
						return false;
					}
				}
			}
		}
		
		return true;
	}


	// Use this for initialization
	public void Awake() 
	{
		GameController.EnsureGameState();

		// Use this one to get a cat seeded with GameState info.
		var catReplacer = CatReplacer.Get();
		if (catReplacer)
		{
			m_cub = catReplacer.GetCat(GameState.Cat.Breed);
			
			// Swap both the Backdrop and ground.
			catReplacer.ChangeBackdrop(GameController.LoadedEnvironment);
		}

		if(m_cub == null)
		{
			m_cub = GameObject.Find("Cub");
		}
		m_camera = GameObject.Find("Camera");
        
        transform.position = m_camera.transform.position;
        transform.rotation = m_camera.transform.rotation;
        
        GameObject thrownObjEffect = GameObject.Find("ThrownObjParticles");

		IChallengeSetup challenge = MiniGameSetup.Challenge;
		ChallengeSetupBallGame challengeBallGame = challenge as ChallengeSetupBallGame;
		BallGameChallenge ballGameChallenge = (challengeBallGame == null) ? null : new BallGameChallenge(challengeBallGame, audio);

		// Without a ball-game challenge, the start position is 6.
		uint startPosDefault = (uint)(ballGameChallenge == null ? 6 : (int)challengeBallGame.m_startPos);
        m_throwingGame = ThrowingGame.Create(m_camera, m_cub, startPosDefault, out m_initialCameraTgt);
        
        m_throwingGame.SetThrownObjParticleEmitter(thrownObjEffect);
		
		m_secondaryCameraTgt = m_initialCameraTgt;

        // Must run after m_throwingGame exists and before any ChangeToThrownItem call, since those
        // fail on a null game or setup list.
        PopulateGameSetup(); 

        UpdateCameraLookAt(m_initialCameraTgt);

		HeadLookBehaviour head = m_cub.GetComponent<HeadLookBehaviour>();

        m_ballTarget = head.AddTarget(new HeadLookBehaviour.Target(0.3f, 0.1f, Vector3.zero, 1, false), false);
		m_playerTarget = head.AddTarget(new HeadLookBehaviour.Target(0.3f, 0.1f, m_camera.transform.position, 1, false), false);
		if(!ChangeToThrownItem (MiniGameSetup.PlayItem))
		{
			ChangeToThrownItem(s_startingItem);
		}

	
        m_throwingGame.SetChallenge(ballGameChallenge);

		if(m_kickParticles != null)
		{
			FootstepManager.Get.SetParticleSystem(m_kickParticles);
		}

		// big kitty!
		ItemAttacher attacher = m_cub.GetComponent<ItemAttacher>();
		if(attacher != null && m_happyPFX != null)
		{
			attacher.AttachParticleSystem(m_happyPFX);
		}
	}

	/// <summary>
	/// Two passes over the enum members. The first counts the ball and disc IDs to size a temporary
	/// array. The second keeps only IDs whose same-named scene object has ThrownObjectParams. The
	/// result is then trimmed to the number kept.
	/// </summary>
	void PopulateGameSetup()
	{
		int count = 0;
		Type t = typeof(UnlockableItemID);
		BindingFlags f = BindingFlags.Static | BindingFlags.Public;
		foreach(FieldInfo field in t.GetFields(f))
		{
			UnlockableItemID id = (UnlockableItemID)field.GetValue(null);
			if((id >= IDs.FirstSmallBall && id <= IDs.LastSmallBall)
				||(id >= IDs.FirstFlyingDisc && id <= IDs.LastFlyingDisc))
			{
				++count;
			}
		}
		BallGame.GameSetup[] temp = new BallGame.GameSetup[count];

		int idx = 0;
		foreach(FieldInfo field in t.GetFields(f))
		{
			UnlockableItemID id = (UnlockableItemID)field.GetValue(null);
			if((id >= IDs.FirstSmallBall && id <= IDs.LastSmallBall)
				||(id >= IDs.FirstFlyingDisc && id <= IDs.LastFlyingDisc))
			{
				GameObject go = GameObject.Find (id.ToString());
				ThrownObjectParams p;
				if(go != null && ((p = go.GetComponent<ThrownObjectParams>()) != null))
				{
					temp[idx] = new BallGame.GameSetup();
					temp[idx].m_unlockableID = id;
					temp[idx].m_gameObject = go;
					p.m_flyingDisc = ((id >= IDs.FirstFlyingDisc) && (id <= IDs.LastFlyingDisc));
					++idx;
				}
				else
				{
					if(go == null)
					{
						Console.WriteLine ("Unable to find thrown object: " + id.ToString());
					}
					else
					{
						Console.WriteLine ("Thrown object: " + id.ToString() + " doesn't have the required component ThrownObjectParams");
					}
				}
			}
		}

		// trim off any extra elements
		m_gameSetups = new BallGame.GameSetup[idx];
		for(idx = 0; idx < m_gameSetups.Length; ++idx)
		{
			m_gameSetups[idx] = temp[idx];
		}
	}

    // Use this for initialization
    public void Start()
	{
		// start the correct backing track
		MusicPlayer.OnStartScene();
		
        StartCoroutine(DesiresScript.ContinuousIncrease());
    }
    
    public void OnDestroy()
    {
		// enqueue game results
		MiniGameSetup.GameResult result;
		result.m_wasChallenge = m_throwingGame.IsChallenge;
		// Each catch counts as 3 playedness.
		result.m_playedness = m_throwingGame.m_totalCatches * 3;
		MiniGameSetup.GameResults.Enqueue(result);

		m_throwingGame.OnDestroy();
		FootstepManager.Get.SetParticleSystem(null);
    }
    
    // Update is called once per frame
    public void Update() 
    {		
		m_throwingGame.Update();	// after this we're free to modify the head look targets
		m_throwingGame.PostAnimAdvance();	// after this we ensure all states are valid before the next animation update
		
		
		// only want to set the emitter active if it's in the air
		TrailEmitter em = m_thrownItem.GetComponent<TrailEmitter>();
		if(em != null)
		{
			em.Active = m_throwingGame.ballState == ThrowingGame.BallState.InAir;
		}

		// Cleared every frame, so a request lasts only one frame.
		m_throwingGame.m_debugChangeRequest = ThrowingGame.DebugChangeRequest.None;

		
		
		// Dread - this is here because we need to force the cat to specific location when at the best attempt point
		Vector3? catPos = m_throwingGame.GetForcedCatPos();
		if(catPos != null)
		{
			m_cub.transform.position = (Vector3)catPos;
		}



        // now we need to set our look targets
		if(m_throwingGame.catState > ThrowingGame.CatState.AtLocation)
		{
			Vector3 catForward = m_throwingGame.BallTransform.position - m_cub.transform.position;

			if(m_throwingGame.catState == ThrowingGame.CatState.FailAtPosition)
			{
				m_playerTarget.Active = false;
				m_ballTarget.Active = false;
			}
			else
			{
				// look between ball and player
				Vector3 camForward = m_camera.transform.position - m_cub.transform.position;
				float dot = Vector3.Dot(camForward, catForward);
				// A positive dot means the ball lies on the camera's side of the cat, so the cat
				// looks at the ball. Otherwise it looks at the player.
				if(dot > 0)
				{
					m_ballTarget.Active = true;
					m_playerTarget.Active = false;
					
					m_ballTarget.WorldPosition = m_throwingGame.BallTransform.position;
				}
				else
				{
					m_playerTarget.Active = true;
					m_ballTarget.Active = false;
				}
			}
		}
		else if(m_throwingGame.catState == ThrowingGame.CatState.None)
		{
			m_playerTarget.Active = false;
			m_ballTarget.Active = false;
		}
		else
		{
			// cat needs to watch the player
			m_playerTarget.Active = true;
			m_ballTarget.Active = false;
		}


		// camera movement!
		if(m_throwingGame.ballState == ThrowingGame.BallState.InAir)
		{
			m_secondaryCameraTgt = m_throwingGame.BallTransform.position;
			m_cameraFollowBall += Time.deltaTime * 2f;
			m_cameraFollowCat -= Time.deltaTime;
		}
		else
		{
			float tmp = m_cameraFollowBall;
			// The decay grows with the weight and has a 0.1/s floor. From 1.0 it drops at 2.1/s,
			// and it still reaches zero from small values.
			m_cameraFollowBall -= (tmp + tmp * tmp) * Time.deltaTime;
			m_cameraFollowBall -= Time.deltaTime * 0.1f;
		
			m_cameraFollowCat += Time.deltaTime;
		}

		// Cat weight is capped at 0.5 and ball weight at 1.
		m_cameraFollowCat = Mathf.Clamp(m_cameraFollowCat, 0f, 0.5f);
		m_cameraFollowBall = Mathf.Clamp01(m_cameraFollowBall);

		// finally, weight average the lerps
		float sum = 1f + m_cameraFollowBall + m_cameraFollowCat;

		Vector3 cameraTarget = m_initialCameraTgt;
		cameraTarget += m_secondaryCameraTgt * m_cameraFollowBall;
		cameraTarget += m_cameraFollowCat * m_throwingGame.GetApproxCatVisPos();
		cameraTarget /= sum;

		UpdateCameraLookAt(cameraTarget);
    }

	void UpdateCameraLookAt(Vector3 _tgtPos)
	{
        Vector3 camLookAt = _tgtPos - m_camera.transform.position;
        // While the target is within 100 units in -z, the rotation is left unchanged.
        if(camLookAt.z < -100)  // don't allow the camera to get too close to the ball
        {
            // compute the maximum anlge that we have to stop the camera turning too much
			float maxAngle = m_throwingGame.m_config.m_cameraMaxTurn;
            float S = Mathf.Tan(maxAngle * Mathf.Deg2Rad);
            float X = camLookAt.x / camLookAt.z;
            // Clamps x/z to ±tan(maxTurn), limiting yaw around -z. With 25° (tan≈0.466), z=-200
            // and x=-150, x becomes about -93.
            if(X > S)
            {
                camLookAt.x = camLookAt.z * S;
            }
            if(X < -S)
            {
                camLookAt.x = camLookAt.z * -S;
            }
            
            camLookAt.Normalize();
            m_camera.transform.rotation = Quaternion.LookRotation(camLookAt);
        }
	}

}
