/*
 * Places a scarecrow whose model is built from the monster player's current outfit. After a
 * five-second grace period, it reacts to a living survivor who has the flashlight on and is inside
 * its trigger. OnTriggerStay collects every living survivor within 7.5 units and passes them to
 * that survivor's TriggerScarecrow. Triggered then applies the penalties once, guarded by the
 * triggered flag, and reports the trap to the monster. In a survivor's view the model turns to
 * face the local character each frame, and it is hidden for a local player who is or becomes a
 * ghost. The object destroys itself 300 seconds after Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;
using Lorrevia.Logic.Buffs;

public class Scarecrow : Special
{
    public GameObject ExplodeFX;

    private bool lookAtCamera;
    private float startTime;
    private bool triggered;
    private float angleSpeed;

    public override SpecialTypes SpecialType
    {
        get { return SpecialTypes.Scarecrow; }
    }

    public override bool IsSurvivorInteractable
    {
        get { return true; }
    }

    public override bool IsGhostInteractable
    {
        get { return false; }
    }

    public override bool CauseInsanity
    {
        get { return true; }
    }

    public override bool CanScare
    {
        get { return true; }
    }

    void Awake()
    {
    }

    void Start()
    {
        startTime = Time.time;
        // The model turns toward the local character in Update only when the local character is a
        // survivor.
        lookAtCamera = StageScript.Instance.LocalCharacter.IsSurvivor;
        CreateModel();
        StartCoroutine(UpdateScarecrow());

        if (StageScript.Instance.LocalCharacter.IsSurvivor)
        {
            SurvivorController sc = StageScript.Instance.LocalCharacter as SurvivorController;
            if (sc.Data.IsGhost)
            {
                // special dont exists when you are a ghost, I am hiding everything
                Hide();
            }
        }

        // This handler hides the model if the local survivor becomes a ghost later on. OnDestroy
        // removes it.
        StageScript.Instance.OnSurvivorRespawnAsGhost += Instance_OnSurvivorRespawnAsGhost;
    }

    protected override void OnDestroy()
    {
        // The stage may already be gone during teardown, so the handler is removed only while an
        // instance exists.
        if (StageScript.HasInstance)
        {
            StageScript.Instance.OnSurvivorRespawnAsGhost -= Instance_OnSurvivorRespawnAsGhost;
        }
        
        base.OnDestroy();
    }

    void Instance_OnSurvivorRespawnAsGhost(SurvivorController obj)
    {
        if (obj == StageScript.Instance.LocalCharacter)
        {
            Hide();
        }
    }

    private void Hide()
    {
        // Only renderers are turned off. The object and its trigger stay active.
        Renderer[] rends = this.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            rend.enabled = false;
        }
    }

    private void CreateModel()
    {
        ClothingResources crs = CharacterManager.LoadClothingResources(StageScript.Instance.Monster.Selection.Clothing);
        CharacterDefinition cd = CharacterManager.GetCharacter(StageScript.Instance.Monster.Selection.Clothing.CharacterId);

        // The model is parented to this object at its own pose, so it moves with the scarecrow and
        // is destroyed with it.
        GameObject character = (GameObject)Object.Instantiate(crs.Prefab, transform.position, transform.rotation, this.transform);
        MonsterAnimation anim = character.GetComponent<MonsterAnimation>();
        if (anim != null)
        {
            anim.IgnoreStage = true;
            anim.SetIdle();
        }

        // set some properties to have the scarecrow match the monster indented
        character.transform.localScale = cd.Scale;

        MilkLOD lod = this.gameObject.AddComponent<MilkLOD>();
        MilkLOD.MilkLODGroup lodGroup = new MilkLOD.MilkLODGroup();
        lodGroup.Distance = 30f;
        lodGroup.gameObjects = new List<GameObject>(1);
        lodGroup.gameObjects.Add(character);
        lod.Groups = new List<MilkLOD.MilkLODGroup>();
        lod.Groups.Add(lodGroup);
        lod.UpdateFPS = 5f;
    }

    void OnTriggerEnter(Collider collider)
    {
        // Enter and stay share one check, so a survivor who is already inside when the grace
        // period ends can still set it off on a later stay.
        OnTriggerStay(collider);
    }

    void OnTriggerStay(Collider collider)
    {
        if (this.triggered)
            return;

        // Contacts are ignored during the first five seconds after Start.
        if (Time.time - startTime < 5f)
            return;

        // Only colliders carrying a SurvivorController count, and only a living survivor with the
        // flashlight on sets the scarecrow off.
        SurvivorController sc = collider.GetComponent<SurvivorController>();
        if (sc != null) {

            if (!sc.Data.IsAlive)
                return;

            if (!sc.Data.FlashlightOn)
                return;

            if (ExplodeFX != null)
            {
                GameObject fx = (GameObject)Instantiate(ExplodeFX);
                fx.transform.position = transform.position;
            }

            // The victim list holds every living survivor within 7.5 units of the scarecrow,
            // including the triggering one if it is in that radius. The distance is measured in
            // full 3D.
            List<SurvivorController> affected = new List<SurvivorController>();
            foreach (SurvivorController survivor in StageScript.Instance.Survivors)
            {
                if (survivor == null) continue;

                if (!survivor.Data.IsAlive) {
                    continue;
                }

                if (Vector3.Distance(transform.position, survivor.transform.position) > 7.5f)
                {
                    continue;
                }

                affected.Add(survivor);
            }

            // triggered is not set here. The flag and the penalties are applied in Triggered.
            sc.TriggerScarecrow(this, affected);
        }
    }

    public void Triggered(List<SurvivorController> affected)
    {
        if (this.triggered)
            return;

        // The flag is set first, so any further call returns without applying the penalties again.
        this.triggered = true;

        BuffFloat sanityBuff = new BuffFloat(BuffTypes.Multiplicative, 0.5f);
        foreach (SurvivorController survivor in affected)
        {
            if (survivor == null)
                continue;

            if (!survivor.Data.IsAlive) {
                continue;
            }

            // Penalty length scales a 30-second base. For example, if MonsterPowerEffectDuration
            // returned 0.5, the mark and the buff would last 15 seconds.
            float seconds = 30f * GameGlobals.MonsterPowerEffectDuration(survivor.Data.Stealth, survivor.Data.MonsterPowerEffectFactor);
            survivor.Data.SetMarked(seconds);
            survivor.Data.Sanity.Value -= 200f;
            // Max sanity drops by 10 but never below 250: 300 becomes 290, 255 becomes 250, and
            // 250 stays 250.
            survivor.Data.Sanity.MaxValue = Mathf.Max(250f, survivor.Data.Sanity.MaxValue - 10f);
            // The shared BuffFloat multiplies the Bravery stat by 0.5 for the same duration.
            survivor.Data.AddTemporaryBuff(survivor.Data.GetBuffedStat(SurvivorData.BuffedStats.Bravery), sanityBuff, seconds);
        }

        MonsterController mc = StageScript.Instance.Monster as MonsterController;
        // Scoring later reads the monster's TrapsSetOff from this same data.
        mc.Data.TrapSetOff();
    }
          
    private IEnumerator UpdateScarecrow()
    {
        // The scarecrow is destroyed 300 seconds after Start, whether or not it was triggered.
        yield return new WaitForSeconds(300f);
        Destroy(this.gameObject);
    }

    void Update()
    {
        if (lookAtCamera) {
            // 57.29578 converts radians to degrees. Only the XZ components are used, so the turn
            // is purely about the vertical axis.
            float currentAngle = GameMath.VectorAngle(GameMath._XZ(transform.forward)) * 57.29578f;

            Vector3 survivorPosition = StageScript.Instance.LocalCharacter.transform.position;
            Vector3 origin = survivorPosition - transform.position;
            float targetAngle = GameMath.VectorAngle(GameMath._XZ(origin)) * 57.29578f;
            // SmoothDampAngle eases toward the target over roughly 0.25 seconds and handles the
            // wrap at 360 degrees. angleSpeed carries the velocity from frame to frame.
            currentAngle = Mathf.SmoothDampAngle(currentAngle, targetAngle, ref angleSpeed, 0.25f);

            // The 90-minus-angle mapping turns the VectorAngle convention into a Unity Y rotation.
            // The current angle is read back from transform.forward in the same convention, so
            // both ends of the damping agree.
            transform.rotation = Quaternion.Euler(0f, -1f * currentAngle + 90f, 0f);
        }
    }
}
