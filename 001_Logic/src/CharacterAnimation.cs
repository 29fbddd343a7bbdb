/*
 * Feeds a character's Animator from its movement and state, and weights its full-body and grounder
 * IK by how visible it is to the main camera. Update pushes the default body state, derives
 * smoothed forward speed and strafe from the position change since the last frame, culls IK and
 * eases the upper-body layer weight toward its target. The parameter hashes are shared statics
 * computed once by Init, which Awake calls. Start finds the IK components, the owning character's
 * footsteps and flashlight grip, and the main camera, which CullIK needs before it does anything.
 */
using UnityEngine;
using Lorrevia.Utils;

[RequireComponent(typeof(Animator))]
public class CharacterAnimation : MonoBehaviour
{
    public enum BodyStates
    {
        Move,
        Stun,
        Grab,
        Pose,
        PlaceTotem,
        Teleport,
        Dead,
        DisableTotem,
        UsePower,
        Release,
        Intro,
        InteractItem,
        GhostRespawn,
        Ending,
        Teleported,
        InteractSelf,
        Heal,
        Lobby,
        Victory,
        Idle,
        ReadyIdle,
        ReviveRecover,
        ReadyDeath,
        Insane,
        FreezedCaptured,
        ReadyAction,
        Scanning,
        Action,
        Stimpack
    };

    public const int UpperBodyLayer = 1;
    public const int RightHandLayer = 3;

    private CharacterFootsteps footsteps;

    protected enum FaceStates
    {
        Idle,
        Scream,
        Pose
    };

    protected enum TorsoStates
    {
        Idle,
        Stun,
        Grab,
        ChargingBattery,
        ThrowingLight,
        PlaceTotem,
        PlacingTrap,
        Interact,
        Panic,
        Action,
        ReadyAction,
        Insane,
        ThrowObject
    };

    protected Animator anim;

    /// <summary>
    /// Animator parameter ids shared by every instance. Init fills them once and the Param
    /// properties expose them.
    /// </summary>
    private static int hashSpeed;
    private static int hashStrafe;

    private static int hashBodyState;
    private static int hashTorsoState;
    private static int hashFaceState;
    private static int hashGripState;

    /// <summary>
    /// x and y hold smoothed strafe and forward speed; z and w are the matching SmoothDamp
    /// velocities.
    /// </summary>
    private Vector4 speedStrafe = new Vector4();

    private Vector3 lastPos = new Vector3();

    protected RootMotion.FinalIK.FullBodyBipedIK bodyIK;
    protected RootMotion.FinalIK.GrounderFBBIK grounderIK;
    private Camera mainCam;

    protected bool setDefaultAnimation = true;
    protected bool isFirstPerson = false;

    private BodyStates defaultAnimation = BodyStates.Pose;

    /// <summary>
    /// Current and target weight of the upper-body layer; Update eases the current value toward the
    /// target each frame.
    /// </summary>
    protected float upperBodyLayerWeight = 0f;
    protected float targetUpperBodyLayerWeight = 0f;

    public static int ParamSpeed { get { return hashSpeed; } }
    public static int ParamStrafe { get { return hashStrafe; } }
    public static int ParamBodyState { get { return hashBodyState; } }
    public static int ParamTorsoState { get { return hashTorsoState; } }
    public static int ParamFaceState { get { return hashFaceState; } }
    public static int ParamGripState { get { return hashGripState; } }

    /// <summary>
    /// Computes the parameter hashes on the first call; a nonzero hashSpeed makes later calls
    /// return at once.
    /// </summary>
    public static void Init()
    {
        if (hashSpeed == 0)
        {
            hashSpeed = Animator.StringToHash("Speed");
            hashStrafe = Animator.StringToHash("Strafe");

            hashBodyState = Animator.StringToHash("BodyState");
            hashFaceState = Animator.StringToHash("FaceState");
            hashGripState = Animator.StringToHash("GripState");
            hashTorsoState = Animator.StringToHash("TorsoState");
        }
    }

    protected virtual void Awake()
    {
        anim = GetComponent<Animator>();
        anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        // Skinned meshes keep fixed 400-unit bounds around their local origin and do not update
        // while offscreen.
        var skinnedMeshes = this.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var smr in skinnedMeshes)
        {
            smr.updateWhenOffscreen = false;
            smr.localBounds = new Bounds(Vector3.zero, new Vector3(400f, 400f, 400f));
        }

        speedStrafe = new Vector4();

        Init();
    }

    /// <summary>
    /// Fades IK out when the character is beside or behind the camera's view or far away. It does
    /// nothing until Start has found a main camera.
    /// </summary>
    private void CullIK()
    {
        if (mainCam == null)
        {
            return;
        }

        // The dot below compares the camera's horizontal facing with the direction from the
        // camera to the character.
        Vector2 toCharacter = transform.position._XZ();
        Vector2 toCam = mainCam.transform.position._XZ();
        Vector2 between = toCam - toCharacter;
        var distance = between.magnitude;

        toCharacter = -between;
        toCam = mainCam.transform.forward._XZ();
        toCharacter.Normalize();
        toCam.Normalize();

        // The camera's own first-person character stands at the camera, at times just behind it, and
        // stays in view.
        var dot = isFirstPerson || toCharacter == Vector2.zero ? 1f : Vector2.Dot(toCharacter, toCam);
        // Maps the dot to 0 at or below 0 and to 1 at 0.5 or more; 0.25 gives 0.5.
        dot = Mathf.Clamp01(Mathf.InverseLerp(0f, 0.5f, dot));

        if (grounderIK != null)
        {
            // The pelvis is never lowered in first person. The grounder weight also fades from
            // full at 15 units to none at 20, so at 17.5 that factor is 0.5.
            grounderIK.solver.lowerPelvisWeight = isFirstPerson?0:1;
            grounderIK.weight = dot * (1f - Mathf.Clamp01(Mathf.InverseLerp(15f, 20f, distance)));
        }

        // Full-body IK fades out between 2 and 5 units beyond the camera's far clip plane.
        bodyIK.GetIKSolver().IKPositionWeight = dot * (1f - Mathf.Clamp01(Mathf.InverseLerp(mainCam.farClipPlane + 2, mainCam.farClipPlane + 5, distance)));
    }

    public void SetDefaultAnimation(BodyStates state)
    {
        defaultAnimation = state;
    }

    private bool cullIK = true;
    /// <summary>
    /// When false, Update skips CullIK and the IK weights stay as last set.
    /// </summary>
    public bool DoCullIK
    {
        get
        {
            return cullIK;
        }

        set
        {
            cullIK = value;
        }
    }

    protected virtual void Update()
    {
        // Outside a stage the default body state is pushed every frame, with the Pose face only
        // for the Pose body state. First person overrides the body state to Move.
        if (setDefaultAnimation)
        {
            if (!StageScript.HasInstance)
            {
                anim.SetInteger(ParamBodyState, (int)defaultAnimation);
                anim.SetInteger(ParamFaceState, (defaultAnimation == BodyStates.Pose) ? (int)FaceStates.Pose : (int)FaceStates.Idle);
            }

            if (isFirstPerson)
            {
                anim.SetInteger(ParamBodyState, (int)BodyStates.Move);
            }
        }

        // A move with a squared length of 12 or more, about 3.46 units in one frame, is treated as
        // a jump and skipped so it does not spike the speed. A zero deltaTime is skipped too,
        // since it is the divisor. lastPos is still updated either way.
        Vector3 diff = transform.position - lastPos;
        if (Time.deltaTime > 0 && diff.sqrMagnitude < (4f * 3f))
        {
            float strafe = 0;
            float speed = 0;

            // Signed speed along the character's right and forward axes, in units per second: 0.05
            // units forward in a 0.02 s frame gives a speed of 2.5.
            strafe = Vector3.Project(diff, transform.right).magnitude / Time.deltaTime;
            if (Vector3.Dot(diff, transform.right) < 0)
            {
                strafe *= -1f;
            }

            speed = Vector3.Project(diff, transform.forward).magnitude / Time.deltaTime;
            if (Vector3.Dot(diff, transform.forward) < 0)
            {
                speed *= -1f;
            }

            // Both values are smoothed over about 0.1 s and snapped to 0 below 0.01, so the
            // animator settles exactly at rest.
            speedStrafe.y = Mathf.SmoothDamp(speedStrafe.y, speed, ref speedStrafe.w, 0.1f);
            speedStrafe.x = Mathf.SmoothDamp(speedStrafe.x, strafe, ref speedStrafe.z, 0.1f);
            if (Mathf.Abs(speedStrafe.x) < 0.01f) { speedStrafe.x = 0f; }
            if (Mathf.Abs(speedStrafe.y) < 0.01f) { speedStrafe.y = 0f; }

            anim.SetFloat(ParamSpeed, speedStrafe.y);
            anim.SetFloat(ParamStrafe, speedStrafe.x);
        }
        lastPos = transform.position;

        if (cullIK)
        {
            CullIK();
        }

        // The layer weight rises twice as fast as it falls: with a 0.02 s frame it closes 4% of
        // the gap per frame going up and 2% going down. Once it is 0.01 or less, the torso state
        // is reset to Idle.
        var mult = upperBodyLayerWeight < targetUpperBodyLayerWeight ? 2 : 1;
        upperBodyLayerWeight = Mathf.Lerp(upperBodyLayerWeight, targetUpperBodyLayerWeight, Mathf.Clamp01(Time.deltaTime * mult));

        anim.SetLayerWeight(CharacterAnimation.UpperBodyLayer, upperBodyLayerWeight);
        if (upperBodyLayerWeight <= 0.01f)
        {
            anim.SetInteger(ParamTorsoState, (int)TorsoStates.Idle);
        }
    }

    /// <summary>
    /// IK starts at zero weight, so nothing is applied until CullIK computes weights. Camera.main
    /// is read once here.
    /// </summary>
    protected virtual void Start()
    {
        var character = NGUITools.FindInParents<CharacterBody>(this.gameObject);
        if(character != null)
        {
            footsteps = character.FootstepsInstance;
        }

        bodyIK = GetComponent<RootMotion.FinalIK.FullBodyBipedIK>();
        grounderIK = GetComponent<RootMotion.FinalIK.GrounderFBBIK>();
        bodyIK.GetIKSolver().SetIKPositionWeight(0);

        if (grounderIK != null)
        {
            grounderIK.weight = 0;
        }

        mainCam = Camera.main;

        if(character != null && character.FlashlightInstance != null)
        {
            var flashlight = character.FlashlightInstance.GetComponent<FlashlightScript>();
            if (flashlight != null)
            {
                anim.SetInteger(ParamGripState, (int)flashlight.Grip);
            }
        }

        OnSettingsChanged();
    }

    /// <summary>
    /// Grounder IK runs only at Unity quality level 2 or higher; while this component is disabled
    /// the check is skipped.
    /// </summary>
    private void OnSettingsChanged()
    {
        if(enabled == false)
        {
            return;
        }

        grounderIK = GetComponent<RootMotion.FinalIK.GrounderFBBIK>();
        if (grounderIK != null)
        {
            grounderIK.enabled = UnityEngine.QualitySettings.GetQualityLevel() >= 2;
        }
    }

    /// <summary>
    /// Forwards the foot index to the owning character's footsteps when Start found them.
    /// </summary>
    private void Footstep(int footIndex)
    {
        if(footsteps != null)
        {
            footsteps.Footstep(footIndex);
        }
    }
}
