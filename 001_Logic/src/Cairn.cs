/*
 * Places a cairn that both survivors and ghosts can interact with, and removes it five minutes
 * after it starts. When a living survivor triggers it, the survivor gets a timed set of penalties
 * and the monster is then notified.
 */
using Lorrevia.Logic.Buffs;
using Lorrevia.Input;
using System;
using System.Collections;
using UnityEngine;

public class Cairn : Special
{
    public override Special.SpecialTypes SpecialType
    {
        get
        {
            return Special.SpecialTypes.Cairn;
        }
    }

    public override bool IsSurvivorInteractable
    {
        get
        {
            return true;
        }
    }

    public override bool IsGhostInteractable
    {
        get
        {
            return true;
        }
    }

    private void Start()
    {
        base.StartCoroutine(this.UpdateCairn());
    }

    private IEnumerator UpdateCairn()
    {
        yield return new WaitForSeconds(300f);
        UnityEngine.Object.Destroy(base.gameObject);
        yield break;
    }

    public void Triggered(SurvivorController affected)
    {
        if (!affected.Data.IsAlive)
        {
            return;
        }

        float fx;
        // Every duration below scales by this factor. With fx 1.2, the flashlight is off for 12 s,
        // the survivor is marked for 36 s and slowed to 85% speed for 12 s.
        fx = GameGlobals.MonsterPowerEffectDuration((float)affected.Data.Stealth, (float)affected.Data.MonsterPowerEffectFactor);
        affected.Data.DisableFlashlight(10f * fx);
        affected.Data.ShoutCooldown.Reset();
        affected.Data.SetMarked(30f * fx);
        affected.Data.CompassCooldown.Reset();
        affected.Data.AddTemporaryBuff(affected.Data.GetBuffedStat(SurvivorData.BuffedStats.Speed), new BuffFloat(BuffTypes.Multiplicative, 0.85f), 10f * fx);

        // Reached only for a living survivor, after all penalties have been applied.
        StageScript.Instance.Monster.Data.TrapSetOff();
    }
}
