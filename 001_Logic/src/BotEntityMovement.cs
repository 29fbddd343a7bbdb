/*
 * Turns pathfinding results into the stick-like Movement and Aim values that a bot's first-person
 * input reads. StartPath hands a path to the Seeker, whose callback OnPathComplete stores the
 * finished path. FixedUpdate then walks the path's waypoints and, after the last one, heads
 * straight to an optional final target position. Update sets Speed from the play state, and
 * FixedUpdate eases targetSpeed toward it. The fixed input overrides make a bot always interact
 * and use a lightstick, and report no flashlight, cancel, shout or item input.
 */
using Lorrevia.Utils;
using Pathfinding;
using System;
using UnityEngine;

public abstract class BotEntityMovement : EntityMovement, ICameraMovement
{
    protected MilkFirstPersonCamera fpCam;
    private Seeker seeker;
    private Quaternion currentRotation;
    protected Path lastAssignedPath;
    protected Path currentPath;
    /// <summary>
    /// Index into currentPath.vectorPath of the waypoint being approached.
    /// </summary>
    private int currentWaypoint;
    private const float NextWaypointDistance = 0.5f;
    private const float FinalWaypointDistance = 0.1f;
    private const float TargetPositionDistance = 0.5f;
    private float targetSpeed;
    private float targetSpeedVel;
    private Vector2 movement;
    /// <summary>
    /// Optional point walked to directly once the path is used up, until the bot is within
    /// FinalWaypointDistance of it.
    /// </summary>
    protected Vector3? targetPosition;
    private Vector2 aim;
    protected float Speed = 1f;

    public override bool IsLocal
    {
        get
        {
            return false;
        }
    }

    public override bool IsBot
    {
        get
        {
            return true;
        }
    }

    public override bool FlashlightSwitch
    {
        get
        {
            return false;
        }
    }

    public override bool Cancel
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Bots always report a lightstick action and never drop it in place.
    /// </summary>
    public override bool Lightstick(out bool dropInPlace)
    {
        dropInPlace = false;

        return true;
    }

    public override bool ConsumibleItem
    {
        get
        {
            return false;
        }
    }

    public override bool DropConsumibleItem
    {
        get
        {
            return false;
        }
    }

    public override bool Shout
    {
        get
        {
            return false;
        }
    }

    public Vector3? LookAtPoint
    {
        get
        {
            return this.controller.LookAtPoint;
        }
    }

    public Camera Camera
    {
        get
        {
            return this.fpCam.Camera;
        }
    }

    public override bool IsRunning
    {
        get
        {
            return this.fpController.IsSprinting;
        }
    }

    public bool CanMove
    {
        get
        {
            return this.Controller.CanMove;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        this.fpCam = base.GetComponent<MilkFirstPersonCamera>();
        WhiteNoiseBotFirstPersonInput component = base.gameObject.GetComponent<WhiteNoiseBotFirstPersonInput>();
        // The bot input component must be on the same GameObject; it is told to read Movement and
        // Aim from this object.
        component.SetMovement(this);
    }

    protected virtual void Start()
    {
        this.seeker = base.GetComponent<Seeker>();
        // Finished paths arrive only through this callback, and seeker is assigned here, so
        // StartPath must not run before Start.
        this.seeker.pathCallback += OnPathComplete;

        this.currentRotation = base.transform.rotation;

        this.InitMovement();
    }

    public Vector2 Movement
    {
        get
        {
            return this.movement;
        }
    }

    protected void FixedUpdate()
    {
        if (!StageScript.Instance.IsPlayState)
        { return; }

        Vector3? moveTarget = null;

        if (this.currentPath != null)
        {
            moveTarget = new Vector3?(this.currentPath.vectorPath[this.currentWaypoint]);
            // Distance is measured on the XZ plane only, so height differences along the path do
            // not stop the bot from advancing.
            if (Vector2.Distance(GameMath._XZ(this.transform.position), GameMath._XZ(this.currentPath.vectorPath[this.currentWaypoint])) < NextWaypointDistance)
            {
                ++this.currentWaypoint;

                // Example: on a 3-waypoint path, reaching index 2 moves the index to 3, which ends
                // the path. In the same step the code falls through to targetPosition.
                if (this.currentWaypoint >= this.currentPath.vectorPath.Count)
                {
                    this.currentWaypoint = 0;
                    this.currentPath = null;
                    moveTarget = null;
                }
            }
        }

        if (!moveTarget.HasValue && this.targetPosition.HasValue && Vector2.Distance(GameMath._XZ(this.transform.position), GameMath._XZ(this.targetPosition.Value)) > FinalWaypointDistance)
        {
            moveTarget = new Vector3?(this.targetPosition.Value);
        }

        if (moveTarget.HasValue)
        {
            // Eases toward Speed over about 0.25 s instead of jumping to it.
            this.targetSpeed = Mathf.SmoothDamp(this.targetSpeed, this.Speed, ref this.targetSpeedVel, 0.25f);

            Vector3 move = moveTarget.Value - this.transform.position;
            move.y = 0f;
            move.Normalize();
            move *= this.targetSpeed;
            // Converted to local space so Movement is relative to the bot's facing: x is strafe
            // and y is forward.
            Vector3 aim = this.transform.InverseTransformDirection(move);
            this.movement = new Vector2(aim.x, aim.z);
            // Horizontal aim turns toward the sideways part of the move at three times its size,
            // clamped to -1..1.
            this.aim = new Vector2(Mathf.Clamp(this.movement.x * 3f, -1f, 1f), Mathf.Clamp(aim.y * 2f, -1f, 1f));
        }
        else
        {
            this.targetSpeed = 0f;
        }
    }

    protected bool CheckVisibility(Vector3 position)
    {
        Camera cam = Camera;
        Vector3 direction = position - cam.transform.position;
        float dirMagnitude = direction.magnitude;
        direction.Normalize();

        if (Vector3.Distance(position, cam.transform.position) > cam.farClipPlane)
        {
            return false;
        }

        // Points whose XZ direction is more than 60 degrees off the facing count as not visible;
        // points within that cone pass on to the ray test.
        if (Vector2.Dot(GameMath._XZ(transform.forward), GameMath._XZ(position - transform.position).normalized) < 0.5f)
        {
            return false;
        }

        RaycastHit hitInfo = new RaycastHit();
        bool isVisible = true;

        // The ray tests only the occluder layer and stops at 95% of the distance, so an occluder
        // in the last 5% before the point does not hide it. For a point 20 units away, the ray is
        // 19 units long.
        if (Physics.Raycast(cam.transform.position, direction, out hitInfo, dirMagnitude * 0.95f, 1 << GameGlobals.LayerOccluder))
        {
            isVisible = false;
        }

        return isVisible;
    }

    protected virtual void StartPath(Path p, Vector3? targetPosition = null)
    {
        this.lastAssignedPath = p;
        // Calling without a target position clears any earlier one.
        this.targetPosition = targetPosition;
        // No per-call callback is passed; the result arrives through the pathCallback registered
        // in Start.
        seeker.StartPath(this.lastAssignedPath, null);
    }

    private void Update()
    {
        UpdateMovement();
        // Speed is 1 during play and 0 otherwise; FixedUpdate also skips all movement outside
        // play.
        Speed = StageScript.Instance.IsPlayState ? 1 : 0;
}

    protected void OnPathComplete(Path p)
    {
        // The waypoint index restarts on every result, while a path with an error leaves
        // currentPath as it was.
        this.currentWaypoint = 0;
        if (!p.error)
        {
            this.currentPath = p;
        }
    }

    public Vector2 Aim
    {
        get
        {
            return this.aim;
        }
    }

    public override bool Interact
    {
        get
        {
            // Bots always request interaction.
            return true;
        }
    }
}
