/*
 * Turns an entity's character data into speeds on the first-person controller of the same
 * GameObject, and declares the input queries that each concrete movement type answers. Awake
 * caches the EntityController and MilkFirstPersonController. Subclasses then call InitMovement
 * once and UpdateMovement repeatedly, and both read those cached references.
 */
using UnityEngine;

/// <summary>
/// Base class for controlling the movement of a player's character.
/// </summary>
public abstract class EntityMovement : MonoBehaviour 
{
    protected MilkFirstPersonController fpController = null;
    protected EntityController controller = null;

    protected EntityMovement()
    {
    }

    public MilkFirstPersonController FirstPersonController
    {
        get { return fpController; }
    }

    public EntityController Controller
    {
        get { return controller; }
    }

    public abstract bool IsLocal { get; }

    public virtual bool IsBot
    {
        get { return false; }
    }

    public virtual bool IsRemote
    {
        get { return false; }
    }

    public abstract bool FlashlightSwitch { get; }

    public abstract bool Lightstick(out bool dropInPlace);

    public abstract bool ConsumibleItem { get; }

    public abstract bool DropConsumibleItem { get; }

	public abstract bool Shout { get; }

	public abstract bool Cancel { get; }

	public abstract bool Compass { get; }

    public abstract bool Interact { get; }

    public abstract bool Teleport { get; }

    public abstract bool Sprint { get; }

    public abstract bool MonsterPower( out MonsterPowerIndices powerIndex);

    public abstract bool IsRunning { get; }

    protected virtual void Awake()
    {
        controller = GetComponent<EntityController>();
        fpController = GetComponent<MilkFirstPersonController>();
    }


    protected void InitMovement()
    {
        if (controller.IsSurvivor)
        {
            SurvivorController survivor = controller as SurvivorController;

            float speed = survivor.Data.Speed;
            // Wound penalty from lives and vitality is applied here and again in UpdateMovement,
            // so it also affects speeds set there afterwards.
            speed *= GameGlobals.SurvivorWoundedSpeed(survivor.Data.Lives, survivor.Data.Vitality);
            
            // Walking speed is 2.3 times the scaled stat. For example, a Speed of 1 and a wounded
            // factor of 0.8 give 1.84.
            fpController.WalkingSpeed = 2.3f * speed;

			fpController.RunningSpeed = GameGlobals.SurvivorRunSpeed(survivor.Data.Tiredness) * speed;

            // Backwards movement starts at half speed and is further scaled by the survivor's own
            // multiplier.
            fpController.BackwardsMultiplier = 0.5f * survivor.Data.BackwardsMultiplier;
        }
        else
        {
            // Only non-survivors have sprint turned off here. For survivors, UpdateMovement later
            // sets it from CanRun.
            fpController.EnableSprint = false;
        }
    }


    protected void UpdateMovement()
    {
        if (controller.IsMonster)
        {
            MonsterController monster = Controller as MonsterController;

			// GameGlobals computes monster walking speed from speed, status and buff values.
			// Running speed is not set for monsters.
			fpController.WalkingSpeed = GameGlobals.MonsterWalkSpeed(
				monster.Data.Speed,
				monster.Data.IsLosingEndurance,
				monster.Data.IsDizzy,
				monster.Data.UnderDirectLight,
				monster.Data.DizzySpeed,
				monster.Data.IsInvisible,
				monster.Data.SpeedBoost,
				monster.Data.GetBuffedStat(MonsterData.BuffedStats.SprintSpeed),
                monster.Data.IsLightSpeedUp);
        }
        else if (controller.IsSurvivor)
        {
            SurvivorController survivor = Controller as SurvivorController;

            float speed = survivor.Data.Speed;

            // Ghosts skip both the wound penalty and the flashlight slowdown, and take the fixed
            // values in the else branch.
            if (!survivor.Data.IsGhost)
            {
                speed *= GameGlobals.SurvivorWoundedSpeed(survivor.Data.Lives, survivor.Data.Vitality);
                if (!survivor.Data.FlashlightOn && survivor.Data.FlashlightOffSlowdown)
                {
                    // Speed drops by 12 percent when the flashlight is off and this survivor has
                    // the slowdown enabled.
                    speed *= 0.88f;
                }
                fpController.WalkingSpeed = 2.3f * speed;
                fpController.EnableSprint = survivor.Data.CanRun;
                fpController.RunningSpeed = GameGlobals.SurvivorRunSpeed(survivor.Data.Tiredness) * speed;
            }
            else
            {
                fpController.EnableSprint = false;
                // Ghost walking speed depends only on GhostWalkSpeed. The running speed of 6 is
                // set even though sprint is disabled.
                fpController.WalkingSpeed = 3.6f * survivor.Data.GhostWalkSpeed;
                fpController.RunningSpeed = 6f;
            }
        }
    }
}
