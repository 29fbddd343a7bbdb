/*
 * Fades a monster's renderers out when its data reports invisibility and back in when it ends:
 * fully hidden for remote views, half transparent for the local one. SetMonster subscribes to the
 * event, and the enable and disable hooks keep that subscription single. Start collects the
 * materials. Each fade is a single coroutine that replaces any running one and steps alpha with
 * SmoothDamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class MonsterInvisible : MonoBehaviour
{
    bool visible = true;

    Renderer[] renderers;
    List<Material> materialList;

    MonsterController monster;

    bool isLocal;

    float currentAlpha = 1;

    float currentAlphaVel;

    public LayerMask IgnoreLayer;

    public float FadeTime = .1f;

    const float EPSILON = .01f;

    Coroutine fadeCoroutine;

    public void SetMonster(MonsterController monster)
    {
        this.monster = monster;
        monster.Data.OnSetInvisible += Data_OnSetInvisible;
        isLocal = monster.IsLocal;
    }

    void Data_OnSetInvisible(bool invisible)
    {
        // Acts only on an actual change of state, so repeated events do not restart the fade.
        if (invisible != !visible)
        {
            visible = !invisible;
            if (fadeCoroutine != null)
                StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(doFade(visible ? 1 : isLocal ? 0.5f : 0f));
        }
    }

    void OnDisable()
    {
        if (monster != null)
        {
            monster.Data.OnSetInvisible -= Data_OnSetInvisible;
        }
    }

    void OnEnable()
    {
        if (monster != null)
        {
            monster.Data.OnSetInvisible -= Data_OnSetInvisible;
            // Removing before adding keeps the handler from being registered twice when the object
            // is re-enabled.
            monster.Data.OnSetInvisible += Data_OnSetInvisible;
        }
    }

    void OnDestroy()
    {
        if (monster != null)
        {
            monster.Data.OnSetInvisible -= Data_OnSetInvisible;
        }
    }

    public void UpdateMaterialList()
    {
        if (materialList == null)
            materialList = new List<Material>();

        materialList.Clear();

        renderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer r in renderers)
        {

            // Renderers on IgnoreLayer layers keep their alpha, but setAlpha still switches them
            // on and off because it walks the full renderers array.
            if (((1 << r.gameObject.layer) & IgnoreLayer) != 0)
                continue;

            // Renderer.materials returns per-renderer instances, so alpha edits do not reach
            // shared materials.
            foreach (Material m in r.materials)
            {
                materialList.Add(m);
            }
        }
    }

    void setAlpha(float alphaValue)
    {
        // Renderers are toggled only when alpha crosses EPSILON, hiding them near zero instead of
        // drawing transparent meshes.
        if ((currentAlpha > EPSILON && alphaValue <= EPSILON) ||
            (currentAlpha <= EPSILON && alphaValue > EPSILON))
        {
            foreach (Renderer r in renderers)
            {
                r.enabled = alphaValue > EPSILON;
            }
        }
        foreach (var mat in materialList)
        {
            mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, alphaValue);
        }

        currentAlpha = alphaValue;
    }

    void Start()
    {
        UpdateMaterialList();
    }

    IEnumerator doFade(float targetAlpha)
    {
        // Smoothing time scales with the distance to cover. With FadeTime 0.1, going from 1 to 0
        // uses 0.1 and going from 1 to 0.5 uses 0.05, never below 0.01.
        float proportionalTime = Mathf.Max(FadeTime * .1f, Mathf.Abs(this.currentAlpha - targetAlpha) * FadeTime);

        do
        {
            setAlpha(Mathf.SmoothDamp(currentAlpha, targetAlpha, ref currentAlphaVel, proportionalTime));
            yield return null;
        } while (Mathf.Abs(this.currentAlpha - targetAlpha) > EPSILON);

        // Snaps to the exact target once within EPSILON, so the last small step does not linger.
        setAlpha(targetAlpha);
    }
}
