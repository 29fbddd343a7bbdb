/*
 * Fades a footprint's material alpha in over LingerTime, holds it, fades it out over LingerTime,
 * then destroys the object. With the defaults it lives 10 seconds: 2 in, 6 held and 2 out. The
 * mesh is only kept when the local character is the monster.
 */
using System.Collections;
using UnityEngine;
using Lorrevia.Utils;

internal class Footprint : MonoBehaviour
{
    public float Duration = 10f;
    public float LingerTime = 2f;

    MeshRenderer renderer;
    SurvivorController survivor;
    float startTime;

    Material material;
    Color color;

    public SurvivorController Survivor
    {
        get { return survivor; }
        set { survivor = value; }
    }

    void Awake()
    {
        renderer = GetComponentInChildren<MeshRenderer>();
    }

    void Start()
    {
        startTime = Time.time;
        // The material is taken before the renderer may be destroyed, so UpdateColor still has
        // something to write to.
        material = renderer.material;
        color = material.color;

        if (!StageScript.Instance.HasLocalCharacter || !StageScript.Instance.LocalCharacter.IsMonster)
        {
            Destroy(renderer);
        }

        StartCoroutine(UpdateFootprint());
    }

    void OnDestroy()
    {
        if (material != null)
        {
            // Destroys the per-renderer material instance that reading renderer.material created.
            Destroy(material);
        }
    }

    void UpdateColor(float f)
    {
        color.a = f;
        material.color = color;
    }

    IEnumerator UpdateFootprint()
    {
        yield return Coroutines.LerpValue(0f, 1f, UpdateColor, Coroutines.LerpType.Linear, LingerTime, false);
        yield return new WaitForSeconds(Duration - LingerTime * 2f);
        yield return Coroutines.LerpValue(1f, 0f, UpdateColor, Coroutines.LerpType.Linear, LingerTime, false);

        Destroy(this.gameObject);
    }
}
