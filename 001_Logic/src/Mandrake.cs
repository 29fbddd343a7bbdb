/*
 * Runs a ground trap that, once armed, is set off by a living survivor who touches it with the
 * flashlight on or while running. The survivor's controller is asked to trigger it. Triggered then
 * shows the effect, plays sound and animation, reports the trap to the monster's data and starts a
 * delayed check. After 3.5 seconds the host collects living survivors within 10 units, applies
 * Exploded to them and sends the list when online. Exploded drives them crazy, marks them and
 * destroys the trap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Mandrake : Special {

    public GameObject TriggerEffect;

    private Animator animator;
    private AudioSource triggerSound;

    private float startTime;
    private bool triggered;
    private bool exploded;

    public override Special.SpecialTypes SpecialType {
        get {
            return Special.SpecialTypes.Mandrake;
        }
    }
    public override bool IsSurvivorInteractable {
        get {
            return !triggered;
        }
    }
    public override bool IsGhostInteractable {
        get {
            return true;
        }
    }

    /// <summary>
    /// Animator and sound are looked up only when a trigger effect is assigned; otherwise they stay
    /// null and Triggered skips them. startTime starts the arming delay checked on contact.
    /// </summary>
    void Start() {
        if (TriggerEffect != null) {
            TriggerEffect.SetActive(false);
            animator = GetComponentInChildren<Animator>();
            triggerSound = TriggerEffect.GetComponent<AudioSource>();
        }

        startTime = Time.time;

        PlantOnGround();
    }

    public bool IsTriggered {
        get {
            return triggered;
        }
    }

    /// <summary>
    /// Entering runs the same checks as staying, so contact is tested from the first frame.
    /// </summary>
    void OnTriggerEnter(Collider collider) {
        OnTriggerStay(collider);
    }

    /// <summary>
    /// Contact is ignored for the first 5 seconds after Start; a trap started at 12 s can first be
    /// set off at 17 s. Triggering goes through the survivor's controller rather than calling
    /// Triggered directly.
    /// </summary>
    void OnTriggerStay(Collider collider) {
        if (triggered) return;

        // Cooldown
        if (Time.time - startTime < 5) return;

        SurvivorController controller = collider.GetComponent<SurvivorController>();
        if (controller != null) {
            // No return if spectator since a spectator survivors have the
            // same life
            if(!controller.Data.IsAlive) return;

            // Check if survivor has his flashlight on or is running
            if (!controller.Data.FlashlightOn && !controller.Data.IsRunning) return;

            controller.TriggerMandrake(this);
        }
    }

    /// <summary>
    /// Repeated calls are ignored. Setting the flag also makes IsSurvivorInteractable false.
    /// </summary>
    public void Triggered() {
        if (triggered) return;

        triggered = true;

        if (TriggerEffect != null)
            TriggerEffect.SetActive(true);

        if (triggerSound != null)
            triggerSound.Play();

        if (animator != null)
            animator.SetTrigger("Triggered");

        StartCoroutine(UpdateMandrake());

        // NetworkSend on TrapSetOff
        if (BaseStageScript.HasInstance)
            if (StageScript.Instance.Monster != null)
                StageScript.Instance.Monster.Data.TrapSetOff();
    }

    /// <summary>
    /// Survivors are gathered 3.5 seconds after triggering, so only those alive and within 10 units
    /// at that moment are included. Peers that are not the host build the list without using it.
    /// </summary>
    IEnumerator UpdateMandrake() {
        yield return new WaitForSeconds(3.5f);

        List<SurvivorController> affected =
            new List<SurvivorController>();

        foreach (SurvivorController survivor in StageScript.Instance.Survivors) {
            if (survivor == null) continue;

            // No return if spectator since a spectator survivors have the
            // same life
            if (!survivor.Data.IsAlive) continue;

            if (Vector3.Distance(transform.position, survivor.transform.position) > 10) continue;

            affected.Add(survivor);
        }

        if (StageScript.Instance.IsHost) {
            Exploded(affected);

            if (StageScript.Instance.IsOnline)
                StageScript.Instance.NetworkLogic.SendExplodeMandrake(this, affected);
        }
    }

    /// <summary>
    /// The exploded flag turns a second call into a no-op. Survivors are rechecked as alive because
    /// the list may have been built earlier. Each one is marked for 20 times the value
    /// MonsterPowerEffectDuration returns for its stealth and effect factor, for example 10 when
    /// that value is 0.5. The trap object is destroyed afterwards.
    /// </summary>
    public void Exploded(List<SurvivorController> affected) {
        if (exploded) return;

        exploded = true;


        foreach (SurvivorController survivor in affected) {
            if (survivor == null) continue;

            // No return if spectator since a spectator survivors have the
            // same life
            if (!survivor.Data.IsAlive) continue;

            survivor.Data.Crazy();
            survivor.Data.SetMarked(20f * GameGlobals.MonsterPowerEffectDuration((float)survivor.Data.Stealth, (float)survivor.Data.MonsterPowerEffectFactor));

        }

        Destroy(gameObject);
    }
}
