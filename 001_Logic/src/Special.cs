/*
 * Base class for placeable items on a stage. Subclasses give their type and override flags that
 * default to off, which cover who can interact with the item and whether it causes insanity. The
 * stage assigns each item an index through Init. GetVisibility turns the item's position relative
 * to a camera into an insanity weight from 0 to 1, and OnDestroy removes the item from the stage
 * when one exists.
 */
using UnityEngine;
using System;

using Lorrevia.Utils;

public abstract class Special : MonoBehaviour {
    public enum SpecialTypes {
        Decoy,
        Wisp,
        Scarecrow,
        EMP,
        Cairn,
        Bait,
        Spikes,
        Beacon,
        Mandrake
    }
    public abstract SpecialTypes SpecialType { get; }
    public virtual bool CauseInsanity { get { return false; } }
    public virtual bool IsMonsterInteractable { get { return false; } }
    public virtual bool IsSurvivorInteractable { get { return false; } }
    public virtual bool IsGhostInteractable { get { return false; } }
    public virtual bool CanScare { get { return false; } }
    public virtual float InsanityFactor { get { return 1f; } }
    public virtual bool HighlightForMonster { get { return false; } }
    public virtual float HighlightDistance { get { return 10f; } }

    public float Height = 1f;

    private int index;
    public int Index { get { return index; } }

    //Called when the Special is created
    public void Init(int index) {
        this.index = index;
    }
    protected void PlantOnGround() {
        SceneUtils.PlantOnLayer( gameObject, GameGlobals.LayerOccluder );
    }

    /// <summary>
    /// Returns 0 unless the item causes insanity and a stage exists. Otherwise it multiplies a
    /// horizontal distance falloff by how centred the item is along the camera's flattened forward
    /// direction, and gives 0 when the item is off screen or blocked.
    /// </summary>
    public virtual float GetVisibility(Camera cam, SurvivorController survivor) {
        if (CauseInsanity == false) { return 0f; }
        if (BaseStageScript.HasInstance == false) { return 0f; }
        //Insanity depends on how close is the special to the survivor inside the current camera view up to 14 meters max (visual default)
        Vector3 localPos = transform.position + new Vector3(0f, Height * 0.5f, 0f);
        //occlusion raycast
        Vector3 diff = localPos - cam.transform.position;
        diff.y = 0f;
        float dist = diff.magnitude;
        if (dist > cam.farClipPlane) { return 0f; }
        // The falloff is linear and reaches zero at 14 meters, so at 7 meters distanceFactor is
        // 0.5.
        float distanceFactor = 1f - Mathf.Clamp01(dist / 14f);
        diff.y = 0f;
        diff.Normalize();
        //factor to see it inside the camera. Closer to the center of the camera means closest to 1
        Vector3 camForward = Vector3.Scale(cam.transform.forward, new Vector3(1, 0, 1)).normalized;
        float dot = Mathf.Clamp01(Vector3.Dot(camForward, diff));
        if (dot < 0.5f) { return 0f; }
        // Only directions within 60 degrees of forward pass. A dot of 0.5 maps to 0 and 1 maps to
        // 1, so a dot of 0.75 gives 0.5, and with a distanceFactor of 0.5 the result is 0.25.
        float dotInterval = (dot - 0.5f) * 2f;

        Vector3 screenPoint;
        RaycastHit hitInfo = new RaycastHit();
        bool occlusion = true;
        screenPoint = cam.WorldToScreenPoint(localPos);
        if (screenPoint.z > 0f && screenPoint.x > 0 && screenPoint.y > 0 && screenPoint.x < cam.pixelWidth && screenPoint.y < cam.pixelHeight) {
            // The ray runs horizontally over the flat distance. A hit on any occluder that does
            // not belong to this item hides it, and no hit leaves it visible.
            if (Physics.Raycast(cam.transform.position, diff, out hitInfo, dist, 1 << GameGlobals.LayerOccluder)) {
                if (hitInfo.collider.GetComponentInParent<Special>() != this) {
                    occlusion = false;
                }
            }
        } else {
            occlusion = false;
        }
        float visible = occlusion ? Mathf.Clamp01(distanceFactor * dotInterval) : 0f;
        return visible;
    }

    protected virtual void OnDestroy() {
        if (BaseStageScript.HasInstance) {
            StageScript.Instance.RemoveSpecial(this);
        }
    }
}
