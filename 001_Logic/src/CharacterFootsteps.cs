using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Per-surface footsteps.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CharacterFootsteps : MonoBehaviour
{
    /// <summary>
    /// Floor mask for detection.
    /// </summary>
    public LayerMask FloorMask;

    /// <summary>
    /// Audio clips to play from, per surface material.
    /// </summary>
    public FootstepMaterial[] FootstepList;

    /// <summary>
    /// Entry 0 is the fallback used when no material matches.
    /// </summary>
    [Serializable]
    public class FootstepMaterial
    {
        public string Id;
        public UnityEngine.ParticleSystem StepParticles;
        public PhysicMaterial Material;
        public AudioClip[] Clips;
    }

    MilkFirstPersonController fpc;

    /// <summary>
    /// Keyed by material hash code, valued by index into FootstepList.
    /// </summary>
    protected Dictionary<int, int> materialHash;
    protected GameObject leftFoot;

    protected GameObject rightFoot;
    protected AudioSource _audio;

    private void Start()
    {
        // A MilkFirstPersonController is only looked for when this object has a parent.
        if(transform.parent != null)
            fpc = GetComponentInChildren<MilkFirstPersonController>();
        materialHash = new Dictionary<int, int>();
        // Starts at 1 because entry 0 is the default; each listed Material must be non-null and
        // distinct or Add throws.
        for (int i = 1; i < FootstepList.Length; i++)
        {
            materialHash.Add(FootstepList[i].Material.GetHashCode(), i);
        }

        Animator anim = GetComponentInChildren<Animator>();
        // Falls back to the parent's children when the animator is not under this object.
        if (anim == null && transform.parent != null)
            anim = transform.parent.GetComponentInChildren<Animator>();

        if (anim != null)
        {
            // Without the BoneNames resource both feet stay null and steps are traced from this
            // object.
            BoneNameDefinition boneNameDef = Resources.Load<BoneNameDefinition>("BoneNames");
            if (boneNameDef != null)
            {
                leftFoot = boneNameDef.FindBone(anim.gameObject, "LeftFoot");
                rightFoot = boneNameDef.FindBone(anim.gameObject, "RightFoot");
            }
        }

        _audio = GetComponent<AudioSource>();
        // Forces fully 3D, quiet, low-priority footsteps regardless of inspector settings.
        _audio.spatialBlend = 1f;
        _audio.spread = 0.2f;
        _audio.rolloffMode = AudioRolloffMode.Linear;
        _audio.maxDistance = 15;
        _audio.priority = 200;

        // Captures the authored volume; setters clamp later changes.
        baseVolume = _audio.volume;
    }

    /// <summary>
    /// Name matches an animation event that passes the foot index.
    /// </summary>
    private void OnFootstep(int footIndex)
    {
        Footstep(footIndex);
    }

    /// <summary>
    /// Base pitch.
    /// </summary>
    private float basePitch = 1;

    public float BasePitch 
    {
        get { return basePitch; }
        set
        { 
            // Pitch is kept in 0.1..2; random variation is added on top.
            basePitch = Mathf.Clamp(value, 0.1f, 2.0f);
        }
    }

    public bool EnableParticles = true;

    /// <summary>
    /// Last used index - prevents hearing the same sound twice.
    /// </summary>
    private int lastIndex = -1;

    public event Action<Collider, Vector3> OnOverrideFootstep;

    public float BaseVolume
    {
        get { return baseVolume; }
        set
        {
            baseVolume = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Performs footstep with given index (left:0, right:1 - good for quads, bad for bipeds).
    /// </summary>
    /// <param name="footIndex">Index 0:Left, 1:Right, other index:chest</param>
    public void Footstep(int footIndex)
    {
        // Very quiet characters skip footsteps entirely.
        if (BaseVolume < 0.15f)
            return;

        // Steps beyond the source's hearing range are skipped before any raycast.
        if(Camera.main != null)
            if ((transform.position - Camera.main.transform.position).sqrMagnitude > _audio.maxDistance * _audio.maxDistance)
                return; // don't play too far away

        // At most one step per 0.15 s, so overlapping animation events from both feet do not
        // double up.
        if (Time.time - lastStepTime < 0.15f)
            return;
        lastStepTime = Time.time;

        // find transform position of this footstep - either left or right.
        Vector3 transformPos = transform.position;
        // Both feet are needed; any index other than 0 uses the right foot.
        if (leftFoot != null && rightFoot != null)
            transformPos = (footIndex == 0 ? leftFoot.transform.position : rightFoot.transform.position);

        // simple raycast
        var props = new RaycastHit();
        // Casts from one unit above the foot, down two units, so it finds floors up to one unit
        // above or below.
        if (Physics.Raycast(transformPos + Vector3.up, -Vector3.up, out props, 2f, FloorMask.value))
        {
            // Any subscriber takes over completely; the default path is then skipped.
            if (OnOverrideFootstep != null)
                OnOverrideFootstep(props.collider, props.point);
            else
                PerformFootstep(props.collider.sharedMaterial, props.point);
        }
    }

    /// <summary>
    /// Performs footstep from given raycast.
    /// </summary>
    /// <param name="material">Surface material (as indicated by raycast, etc).</param>
    /// <param name="pos">Location.</param>
    public void PerformFootstep(PhysicMaterial material, Vector3 pos)
    {
        int i = 0;//default
        if (material != null)
        {
            // A new material is cached as 0, then replaced by the first entry whose name contains
            // its name, so later lookups skip the search.
            if (!materialHash.ContainsKey(material.GetHashCode()))
            {
                materialHash.Add(material.GetHashCode(), 0);//no match default
                for (int j = 1; j < FootstepList.Length; j++)
                {
                    if (FootstepList[j].Material.name.Contains(material.name))
                    {
                        materialHash[material.GetHashCode()] = j;
                        break;
                    }
                }
            }
            i = materialHash[material.GetHashCode()];
        }

        // The clamp guards an index left over after FootstepList was shortened.
        var list = FootstepList[Mathf.Clamp(i,0,FootstepList.Length-1)];
        
        // An entry with no clips fails here.
        int index = GameMath.Random.Next(list.Clips.Length);
        // A repeated pick moves to the next clip, wrapping; a single clip still repeats.
        if (index == lastIndex)
        {
            index++;
            if (index >= list.Clips.Length)
                index = 0;
        }
        AudioClip clip = list.Clips[index];

        // lastIndex is shared across all surfaces, so switching surfaces can still skip a valid
        // index.
        lastIndex = index;

        // Each step cuts off the previous one instead of overlapping.
        if (_audio.isPlaying)
            _audio.Stop();

        _audio.clip = clip;
        _audio.pitch = basePitch + UnityEngine.Random.Range(-0.15f, 0.15f);
        _audio.volume = baseVolume;
        // Walking plays at 65% of sprint volume, then a further random 65..100%.
        if (fpc != null)
            _audio.volume *= (fpc.IsSprinting ? 1f:0.65f);
        _audio.volume *= UnityEngine.Random.Range(0.65f, 1f);
        _audio.Play();

        if (EnableParticles && list.StepParticles != null)
        {
            // The single shared particle system per surface is moved to each step, so fast steps
            // can relocate it mid-emission.
            list.StepParticles.transform.position = pos;
            list.StepParticles.Play();
        }
    }
    private float lastStepTime;
    private float baseVolume;
}
