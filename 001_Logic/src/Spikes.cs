/*
 * Ground trap that arms five seconds after Start. Once armed, it hands itself to a living survivor
 * who enters or stands in its trigger volume. Triggered applies the penalties, scaled by the
 * survivor's stealth-based effect duration, and notifies the monster, and it acts only once.
 */
using UnityEngine;

using Lorrevia.Logic;
using Lorrevia.Utils;
using Lorrevia.Logic.Buffs;

public class Spikes : Special {
    public override SpecialTypes SpecialType { get { return SpecialTypes.Spikes; } }
    public GameObject TriggerFxPrefab;
    public override bool IsSurvivorInteractable { get { return false; } }
    public override bool IsGhostInteractable { get { return true; } }

    //time in seconds since game started when the spike was created 
    private float startTime;
    private bool triggered;
    private void Start() {
        startTime = Time.time;
        PlantOnGround();
    }
    private void OnTriggerEnter(Collider collider) {
        OnTriggerStay(collider);
    }
    private void OnTriggerStay(Collider collider) {
        if (triggered) { return; }
        if (Time.time - startTime < 5f) { return; }
        SurvivorController sc = collider.GetComponent<SurvivorController>();
        if (sc != null) {
            if (sc.Data.IsAlive == false) { return; }
            sc.TriggerSpikes(this);
        }
    }
    public void Triggered(SurvivorController sc) {
        //Trigger only if I haven't been triggered yet
        if (triggered) { return; }
        // The flag is set before the null and alive checks, so a call without a valid survivor
        // still uses up the trap.
        triggered = true;
        if (sc == null) { return; }
        if (sc.Data.IsAlive == false) { return; }
        sc.Data.DisableMovement(7.5f * GameGlobals.MonsterPowerEffectDuration( sc.Data.Stealth, sc.Data.MonsterPowerEffectFactor ));
        sc.Data.SetMarked( 22.5f * GameGlobals.MonsterPowerEffectDuration( sc.Data.Stealth, sc.Data.MonsterPowerEffectFactor ) );
        // Speed is multiplied by 0.6 for a fixed 22.5 seconds, while the movement lock and the
        // mark scale with the effect duration.
        sc.Data.AddTemporaryBuff( sc.Data.GetBuffedStat(SurvivorData.BuffedStats.Speed), new BuffFloat( BuffTypes.Multiplicative, 0.6f ), 22.5f );
        // The monster notice and the effect spawn happen only when a stage and its monster exist.
        if( BaseStageScript.HasInstance && StageScript.Instance.Monster != null) {
            StageScript.Instance.Monster.Data.TrapSetOff();
            if (TriggerFxPrefab != null) {
                var obj = Instantiate( TriggerFxPrefab );
                obj.transform.position = sc.transform.position;
                SpikesFx fx = obj.GetComponent<SpikesFx>();
                fx.Trigger( sc );
            }
        }
    }
}
