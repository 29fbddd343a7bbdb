/*
 * A monster-interactable special that destroys its own game object after 300 seconds. Each frame
 * it looks up the stage's monster, if there is one. While that monster is closer than 50 times the
 * modifier, it calls DisableHighlighting with the bait effect duration.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class Bait : Special
{
    public override SpecialTypes SpecialType { get { return Special.SpecialTypes.Bait; } }
    public override bool IsSurvivorInteractable { get { return false; } }
    public override bool IsMonsterInteractable { get { return true; } }

    public override bool HighlightForMonster { get { return true; } }
    public override float HighlightDistance { get { return 50; } }

    float modifier = 1;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(UpdateBait());
    }

    public float Modifier { get { return modifier; } set { modifier = value; } }

    IEnumerator UpdateBait()
    {
        yield return new WaitForSeconds(300);

        Destroy(gameObject);
    }

    void Update()
    {
        MonsterController monster = StageScript.Instance.Monster as MonsterController;
        if (monster == null)
        {
            return;
        }

        // With the default modifier of 1 the radius is 50 units, and a modifier of 2 raises it to
        // 100.
        if(Vector3.Distance(transform.position, monster.transform.position) < 50*modifier)
        {
            monster.Data.DisableHighlighting(GameGlobals.BaitEffectDuration);
        }
    }
}
