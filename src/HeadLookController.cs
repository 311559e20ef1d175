using UnityEngine;

/// <summary>
/// Turns the head and eyes toward Target on each Advance, limited in angle from the pose captured
/// in Awake and in speed per second; FadeOut eases them back to the animated pose.
/// </summary>
public class HeadLookController : MonoBehaviour {
    public const float HeadMaxRadsPerSec = 2.0f;
    public const float EyeMaxRadsPerSec  = 3.0f;
    /// <summary>
    /// Angle limits are radians from the default look direction: 1.2 is about 69 degrees, 0.3 about
    /// 17.
    /// </summary>
    public const float HeadAngleLimit    = 1.2f;
    public const float EyeAngleLimit     = 0.3f;
    public const float EyeLookReliance   = 0.2f; // [0,1]
    public const float LookReturnLaziness = 0.8f; // [0,1] - rate of return to 'defOri' when we lose interest in something
    
    /// <summary>
    /// With a scale of 0 the adjusted limit always equals the base limit, so the power has no
    /// effect.
    /// </summary>
    public const float HighAngleAccelerationScale = 0.0f;
    public const float HighAngleAccelerationPower = 0.5f;
	
	public Transform m_head;
	public Transform m_leftEye;
	public Transform m_rightEye;
	
	private Quaternion m_defHeadOriBS;
	private Quaternion m_defLEyeOriBS;
	private Quaternion m_defREyeOriBS;
	
	private Vector3 m_headRefLook;
	private Vector3 m_eyeRefLook;
	
	private Quaternion m_lastHeadOriBS;
	private Quaternion m_lastLEyeOriBS;
	private Quaternion m_lastREyeOriBS;
	
	private Vector3 m_target = Vector3.zero;
    private bool m_fadeOut = true;
    private bool m_invalidLastOris = true;
	
	public void FadeOut() {
        m_fadeOut = true;
	}
	
	public Vector3 Target {
		set {
			m_target = value;
            // Read before UpdateRequired is set: if no update was running, the saved orientations
            // are stale and Advance re-samples them first.
            m_invalidLastOris = !UpdateRequired;
            UpdateRequired = true;
            m_fadeOut = false;
		}
		get {
	        return m_target;
        }
	}
	
	public bool UpdateRequired {
		get; private set;
	}
	
	// Use this for initialization
	public void Awake() {
		// All three bones must resolve; the lines below dereference each one.
		if (m_head == null) {
			InitDefaultHeadlookParams();
		}

        m_defHeadOriBS = m_head.localRotation;
        m_defLEyeOriBS = m_leftEye.localRotation;
        m_defREyeOriBS = m_rightEye.localRotation;

        SaveLastOrientations();
		
		// Reference look axes are used in bone space: the head uses its initial local rotation
		// applied to up, the eyes look along local -X.
		m_headRefLook = m_head.localRotation * Vector3.up;
        
        m_eyeRefLook = new Vector3(-1, 0, 0);
	}
	
	public void InitDefaultHeadlookParams() {
        const string HipPath = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Spine3/Bip01 Neck/Bip01 Neck1/Bip01 Head";
        const string LEyePath = HipPath + "/Bip01 L Eyeball";
        const string REyePath = HipPath + "/Bip01 R Eyeball";

        m_head = gameObject.transform.FindChild(HipPath);
        m_leftEye = gameObject.transform.Find(LEyePath);
        m_rightEye = gameObject.transform.FindChild(REyePath);

        if (m_head == null) Debug.LogError("Head transform not found");
		if (m_leftEye == null) Debug.LogError("Left eye transform not found");
		if (m_rightEye == null) Debug.LogError("Right eye transform not found");
	}
	
	public void SaveLastOrientations() {
		m_lastHeadOriBS = m_head.localRotation;
		m_lastLEyeOriBS = m_leftEye.localRotation;
		m_lastREyeOriBS = m_rightEye.localRotation;
	}
	
	public void Advance(float deltaTime) {
        // Bones are left alone once UpdateRequired is false; only the head result sets it, so the
        // eyes stop with the head.
        if (UpdateRequired) {
            if (m_invalidLastOris) {
                SaveLastOrientations();
                m_invalidLastOris = false;
            }
            
            Quaternion newHeadOri = ApplyHead(m_target, m_head, m_lastHeadOriBS, m_defHeadOriBS, deltaTime);
            // The head is written before the eyes are computed, since the eyes read their world
            // pose, which the head moves when they are its children.
            m_head.rotation = newHeadOri;
			
			Quaternion newLEyeOri = ApplyEye(m_target, m_leftEye, m_lastLEyeOriBS, m_defLEyeOriBS, deltaTime);
			Quaternion newREyeOri = ApplyEye(m_target, m_rightEye, m_lastREyeOriBS, m_defREyeOriBS, deltaTime);
			
			m_leftEye.rotation = newLEyeOri;
			m_rightEye.rotation = newREyeOri;

            // Stored in bone space, so the next step starts from this result relative to wherever
            // the parent has moved.
            SaveLastOrientations();
        }
    }
	
	private static Quaternion QFromAxisAngle(Vector3 axis, float angle) {
        // 57.29578f*x converts radians to degrees
        return Quaternion.AngleAxis(57.29578f * angle, axis);
    }
	
	/// <summary>
	/// Turns animOri toward targetDir by the angle between them, shortened by however far the
	/// target lies beyond the limit from defOri. Example: limit 1.2, target 1.5 from default and
	/// 1.0 from anim gives a turn of 0.7.
	/// </summary>
	private static Quaternion CalculateTargetOri(
        Vector3 targetDir,
        Vector3 referenceDir,
		Quaternion animOri,
		Quaternion defOri,
        float angleLimit,
        Vector3 basePos
    ) {
        // Step 1: get inital rotation towards target
        Quaternion targetOri = animOri;
        Vector3 animTarget = animOri * referenceDir;
        Vector3 TargetOriginTarget = defOri * referenceDir;
		
        // Check angle between default orientation and target - if angle is within limit no need to turn so skip this step
        float cosAngleToTarget = Vector3.Dot(targetDir, animTarget);
        // Assumes unit directions; equal directions skip the turn and keep animOri.
        if (cosAngleToTarget < 1.0f) { // checks for angle != 0, because cos(0) = 1.0f
		
			float angleToTarget = Mathf.Acos(cosAngleToTarget);
			float adjustedAngleLimit = angleLimit * (1.0f + (float) System.Math.Pow(angleToTarget, HighAngleAccelerationPower)*HighAngleAccelerationScale );
			
            // clamp cos since float inaccuracies could otherwise cause value outside [-1, 1]
            float cosTargetToLimit = (float) System.Math.Min(Vector3.Dot(targetDir, TargetOriginTarget), 1.0f); 
            float angleToLimit = Mathf.Acos(cosTargetToLimit);

            // Check if we need to clamp
            if (angleToLimit > adjustedAngleLimit) {
                angleToTarget -= angleToLimit - adjustedAngleLimit;
            }
            
            Vector3 axis = Vector3.Normalize(Vector3.Cross(animTarget, targetDir));
            Quaternion localTargetOri = QFromAxisAngle(axis, angleToTarget);
            targetOri = localTargetOri * animOri;
        }
        return targetOri;
    }
	
	/// <summary>
	/// Returns lastOri when the halfway orientation faces more than 90 degrees from the default
	/// direction; otherwise steps toward targetOri by at most maxDeltaAngle.
	/// </summary>
	private static Quaternion CalculateFinalOri(
        Quaternion lastOri,
        Quaternion targetOri,
		Vector3 referenceDir,
		Quaternion defOri,
        float closeEnoughAngle,
        float maxDeltaAngle
    ) {
        // if we're half way, check if we should abort - if the half way point is past the limit, abort
        Quaternion middleOri = Quaternion.Lerp(lastOri, targetOri, 0.5f);
        Vector3 middleWS = middleOri * referenceDir;
        Vector3 defLook = defOri * referenceDir;
        float middleDotLook = Vector3.Dot(middleWS, defLook);
		
		if (middleDotLook < 0.0f) {
			// past the def limit check
			return lastOri;
		}
		
		// clamp quaternion dot at 1 to stop Acos returning NaN
		float cosAngleToTarget = System.Math.Min(1.0f, System.Math.Abs(Quaternion.Dot(targetOri, lastOri))); // target diff from last
		
		// Acos of the quaternion dot is half the rotation between the two orientations; the dead
		// zone and step cap are compared against that value.
		float angleToTarget = Mathf.Acos(cosAngleToTarget);
		float deltaAngle = System.Math.Max(0.0f, angleToTarget - closeEnoughAngle); // dead zone stops us jittering all the time
		// If angleToTarget is 0 this is 0/0, which is NaN; the test below is then false and
		// targetOri is returned.
		float usedOri = System.Math.Min(deltaAngle, maxDeltaAngle) / angleToTarget; // max acceptable amount, ignored if using 1.0f
		
		// Example: angle 0.5, dead zone 0.06, cap 2*(1/60) = 0.033, so usedOri is 0.033/0.5, about
		// 0.067.
		if (usedOri < 1.0f) {
			Quaternion interpOri = Quaternion.Lerp(lastOri, targetOri, usedOri);
			return interpOri;
		}
        return targetOri;
    }
	
	private Quaternion ApplyHead(Vector3 targetWS, Transform bone, Quaternion lastOriBS, Quaternion defOriBS, float deltaTime) {
		// Velocity scaling; rads --> velocity -- how much we can move per second
		float scaledMaxSpeed = HeadMaxRadsPerSec * deltaTime;
		
        // Get direction of target relative to us, since our final ori will essentially be a point at the target
        Vector3 TargetDirectionWS = Vector3.Normalize(targetWS - bone.position);

        // Now we go around trying to tilt from the neck when we look up - this looks unnatural
        float TargetElevationAngle = Mathf.Asin(TargetDirectionWS.y);
        float CosTargetElevationAngle = Mathf.Cos(TargetElevationAngle);
		// Near-vertical targets skip this, as the rescale below divides by this cosine. Otherwise
		// the head pitches 15 degrees less than needed and the eyes make up the rest: a target 30
		// degrees up gives 15.
		if (CosTargetElevationAngle > 0.001f) { // - some epsilon due to precision, but also prevent div by 0
			// since we're ignoring the vert component, reduce extra elevation by a few degrees
			TargetElevationAngle -= 15*Mathf.PI/180;
			TargetElevationAngle = Mathf.Max(-Mathf.PI/2, TargetElevationAngle); // just to make sure
			
			// now re-calculate target vector so the eyes stay on it, except now it's inclined a little
			float CosNeckTargetElevationAngle = Mathf.Cos(TargetElevationAngle);
			// Scaling x and z by the cosine ratio keeps the heading while changing elevation; the
			// result is already near unit length.
			float VectorScale = CosNeckTargetElevationAngle / CosTargetElevationAngle;
			Vector3 NeckTargetDirectionWS = new Vector3(TargetDirectionWS.x*VectorScale, Mathf.Sin(TargetElevationAngle), TargetDirectionWS.z*VectorScale);
			
			TargetDirectionWS = Vector3.Normalize(NeckTargetDirectionWS);
		}
		
        // Those 'BS' suffixes indicate the orientation is in 'Bone Space', ie rotations on the x component mean nothing to the neck
        // the 'WS' ones are for 'World Space' - things like TargetDirectionWS deal in actual world orientations (useful for
        // determining the difference between where you want to look and where you are looking). When the target orientation is
        // finished, it is converted to BoneSpace so the bone will rotate to that orientation.
        
        Quaternion defOriParent = bone.parent.rotation * defOriBS;
        Quaternion lastOriParent = bone.parent.rotation * lastOriBS;
		
        LineWS(bone.position, targetWS, Color.black);

        Quaternion targetOri = bone.rotation;

        // While fading, the target is the current animated pose, so the head eases from its last
        // pose back to the animation.
        if (!m_fadeOut) {
            targetOri = CalculateTargetOri(
                TargetDirectionWS,
                m_headRefLook,
                bone.rotation,
                defOriParent,
                HeadAngleLimit,
                bone.position
            );
        }

        LineDirWS(bone.position, defOriParent * m_headRefLook, Color.green);
        LineDirWS(bone.position, bone.rotation * m_headRefLook, Color.white);
        LineDirWS(bone.position, targetOri * m_headRefLook, Color.red);

        // Velocity scaling - rads --> this value means if we're within 0.06 radians of the desired pos, we don't need to move, but keep animating towards it
        float closeToOriAngle = m_fadeOut ? 0.0f : 0.06f;
        // While fading there is no dead zone, so the return completes, and it runs at 0.8 of
        // normal speed.
        scaledMaxSpeed = m_fadeOut ? scaledMaxSpeed * LookReturnLaziness : scaledMaxSpeed;
        Quaternion finalOri = CalculateFinalOri(
            lastOriParent,
            targetOri,
            m_headRefLook, defOriParent,
            closeToOriAngle,
            scaledMaxSpeed
            );
        
        // Stays true until the head lands exactly on its target, including the end of a fade.
        UpdateRequired = finalOri != targetOri;
		return finalOri;
    }
	
	private Quaternion ApplyEye(Vector3 targetWS, Transform bone, Quaternion lastOriBS, Quaternion defOriBS, float deltaTime) {
		// Velocity scaling; rads --> velocity -- how much we can move per second
		float scaledMaxSpeed = EyeMaxRadsPerSec * deltaTime;
		
        // Get direction of target relative to us, since our final ori will essentially be a point at the target
        Vector3 TargetDirectionWS = Vector3.Normalize(targetWS - bone.position);
		
        Quaternion defOriParent = bone.parent.rotation * defOriBS;
        Quaternion lastOriParent = bone.parent.rotation * lastOriBS;

        Quaternion targetOri = bone.rotation;

        if (!m_fadeOut) {
            targetOri = CalculateTargetOri(
                TargetDirectionWS,
                m_eyeRefLook,
                bone.rotation,
                defOriParent,
                EyeAngleLimit,
                bone.position
            );
        }

        Quaternion finalOri = CalculateFinalOri(
            lastOriParent,
            targetOri, m_eyeRefLook,
            defOriParent,
            0.0f,
            scaledMaxSpeed
			);
		
		return finalOri;
    }
	
    private void LineWS(Vector3 p0, Vector3 p1, Color colour) {
    }

    private void LineDirWS(Vector3 p0, Vector3 dir, Color colour) {
        LineWS(p0, p0 + (dir*100.0f), colour);
    }
}
