/*
 * A trap planted on the ground that arms five seconds after Start. From then on, a living survivor
 * inside its trigger with the flashlight on or while running sets it off. That survivor's
 * TriggerEMP gets this trap and every living survivor within 10 units. Triggered then runs its
 * effects once, guarded by the triggered flag: each living affected survivor loses the flashlight
 * and is marked, and the monster's data records the trap going off and refills its Assault power.
 */
using UnityEngine;
using Lorrevia;
using System.Collections.Generic;

public class EMP : Special
{
    /// <summary>
    /// Set in Start and compared against Time.time, so the five-second arming delay counts from
    /// spawn.
    /// </summary>
    float startTime;
    bool triggered;

    public override SpecialTypes SpecialType
    {
        get { return SpecialTypes.EMP; }
    }

    public override bool IsSurvivorInteractable
    {
        get { return true; }
    }

    private void Start()
    {
        startTime = Time.time;
        PlantOnGround();
    }

    void OnTriggerEnter(Collider collider)
    {
        // Entry runs the same checks as lingering, so a survivor who is already inside when the
        // trap arms still triggers it through OnTriggerStay.
        OnTriggerStay(collider);
    }

    void OnTriggerStay(Collider collider)
    {
        if (triggered)
        {
            return;
        }

        // Arming delay: for example, spawned at time 12.0, nothing happens before 17.0.
        if (Time.time - startTime < 5f)
        {
            return;
        }

        SurvivorController survivor = collider.GetComponent<SurvivorController>();
        if (survivor != null)
        {
            if (!survivor.Data.IsAlive)
            {
                return;
            }

            if (!survivor.Data.FlashlightOn && !survivor.Data.IsRunning)
            {
                return;
            }

            // The list is built from every survivor on the stage, not only those inside the
            // trigger, so the triggering survivor is included only if within range.
            List<SurvivorController> affected = new List<SurvivorController>();
            foreach (var sc in StageScript.Instance.Survivors)
            {
                if (sc == null)
                {
                    continue;
                }

                if (!sc.Data.IsAlive)
                {
                    continue;
                }

                if (Vector3.Distance(transform.position, sc.transform.position) > 10f)
                {
                    continue;
                }

                affected.Add(sc);
            }

            survivor.TriggerEMP(this, affected);
        }
    }

    /// <summary>
    /// Applies the effects; the flag set here also silences OnTriggerStay, so later contacts do
    /// nothing.
    /// </summary>
    public void Triggered(List<SurvivorController> affected)
    {
        if (triggered)
        {
            return;
        }

        triggered = true;

        foreach (var sc in affected)
        {
            if (sc == null)
            {
                continue;
            }

            if (!sc.Data.IsAlive)
            {
                continue;
            }

            // Base duration is 20 seconds, scaled per survivor by the factor from their Stealth
            // stat and power-effect factor; a factor of 0.5 gives 10 seconds of darkness and 10 of
            // marking.
            sc.Data.DisableFlashlight(20f * GameGlobals.MonsterPowerEffectDuration((int)sc.Data.Stealth, sc.Data.MonsterPowerEffectFactor));
            sc.Data.SetMarked(20f * GameGlobals.MonsterPowerEffectDuration((int)sc.Data.Stealth, sc.Data.MonsterPowerEffectFactor));
        }

        // The monster is only touched while a stage instance exists and has a monster.
        if (StageScript.HasInstance && StageScript.Instance.Monster != null)
        {
            StageScript.Instance.Monster.Data.TrapSetOff();

            StageScript.Instance.Monster.Data.RefillPower(MonsterPowers.Assault);
        }
    }
}
