/*
 * Drives the locally controlled character from a CharacterInput created in Awake, which also links
 * this component to the white-noise first-person input. Start applies the initial speeds. Update
 * recomputes speeds each frame and records when the flare and consumable buttons were pressed.
 * Lightstick and DropConsumibleItem use those times to tell a quick tap from a hold of at least
 * 0.35 seconds.
 */
using Lorrevia;
using UnityEngine;

public class LocalEntityMovement : EntityMovement, ICameraMovement
{
    protected MilkFirstPersonCamera fpCam = null;
    CharacterInput characterInput;
    float flarePressTime = -1000.0f;
    float consumiblePressTime = -1000.0f;

    public override bool IsLocal
    {
        get { return true; }
    }

    public bool CanMove
    {
        get { return controller.CanMove; }
    }

    public bool FreeLook
    {
        get { return controller.FreeLook; }
    }

    public Vector3? LookAtPoint
    {
        get {  return controller.LookAtPoint; }
    }

    public MilkFirstPersonCamera FPSCamera
    {
        get { return fpCam; }
    }

    public Camera Camera
    {
        get { return fpCam.Camera; }
    }

    public CharacterInput Input
    {
        get { return characterInput; }
    }

    public Lorrevia.Input.InputGroup InputGroup
    {
        get { return characterInput.InputGroup; }
    }

    protected override void Awake()
    {
        base.Awake();
        fpCam = GetComponent<MilkFirstPersonCamera>();
        characterInput = new CharacterInput();
        WhiteNoiseLocalFirstPersonInput whiteNoiseInput = gameObject.GetComponent<WhiteNoiseLocalFirstPersonInput>();
        whiteNoiseInput.SetMovement(this);
        
    }

	void Start() 
	{
		InitMovement();
	}

    void OnSettingsChanged()
    {
        characterInput.ResetInputGroup();
    }

    public override bool FlashlightSwitch
    {
        get { return characterInput.FlashlightSwitch; }
    }

    public override bool Lightstick( out bool dropInPlace)
    {
        // Releasing the flare button uses it normally. If it is pressed at 10.0 and released at
        // 10.2, this returns true with dropInPlace false. Still holding at 10.4 instead returns
        // true with dropInPlace true.
        if (characterInput.Flare.Released)
        {
            dropInPlace = false;
            return true;
        }
        else if (characterInput.Flare.Value.Value && !characterInput.Flare.Pressed
            && Time.realtimeSinceStartup - flarePressTime >= 0.35f)
        {
            // Excluding Pressed keeps the press frame itself from counting as a hold. Once past
            // the threshold, this branch returns true on every frame the button stays held.
            dropInPlace = true;
            return true;
        }

        dropInPlace = false;
        return false;
    }

	public override bool ConsumibleItem
	{
		// The consumable is used on release. Holding it past 0.35 seconds is reported by
		// DropConsumibleItem instead.
		get { return characterInput.ConsumibleItem.Released; }
	}

	public override bool DropConsumibleItem
	{
		get 
		{
            if (characterInput.ConsumibleItem.Value.Value && !characterInput.ConsumibleItem.Pressed
                && Time.realtimeSinceStartup - consumiblePressTime >= 0.35f)
            {
                return true;
            }

            return false;
		}
	}

	public override bool Shout
	{
		get { return characterInput.Shout; }
	}

    public override bool Sprint
    {
        get { return characterInput.Sprint; }
    }

    public override bool IsRunning
    {
        get { return fpController.IsSprinting; }
    }

	public override bool Interact
	{
		get { return characterInput.Interact; }
	}

	public override bool Teleport
	{
		get { return characterInput.Teleport; }
	}

	public override bool Cancel
	{
		get { return characterInput.CancelAction; }
	}

    public override bool MonsterPower(out MonsterPowerIndices powerIndex)
    {
        if (characterInput.MonsterPower(out powerIndex))
        {
            return true;
        }
        return false;
    }

	public override bool Compass
	{
		get { return characterInput.Compass; }
	}

    public bool CanRun
    {
        // The && short-circuits, so the cast to SurvivorData only runs for survivors.
        get { return controller.IsSurvivor && ((SurvivorData)controller.Data).CanRun; }
    }


    void Update()
    {
        UpdateMovement();

        // Press times use realtimeSinceStartup, so the hold threshold ignores Time.timeScale.
        if (characterInput.Flare.Pressed)
        {
            flarePressTime = Time.realtimeSinceStartup;
        }

        if (characterInput.ConsumibleItem.Pressed)
        {
            consumiblePressTime = Time.realtimeSinceStartup;
        }
    }

    void OnDestroy()
    {
        if (characterInput != null)
        {
            // The input group is released only when Awake has created the CharacterInput.
            characterInput.RemoveInputGroup();
        }
    }
}
