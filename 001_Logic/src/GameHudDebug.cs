/*
 * Debug overlay that shows local character and monster stats as progress bars and text labels,
 * refreshed every 0.05 seconds by a looping coroutine. Start finds each widget by child name
 * suffix, hides the survivor-only rows when the local character is on the monster team, reflows
 * the grid and starts the loop. For a survivor, the loop shows that survivor's meters, monster
 * visibility and distances to the monster and the nearest goal. Otherwise it shows the monster's
 * distance to the nearest survivor and totem spawn, plus each bot survivor's state. Monster
 * endurance is shown for both.
 */
using Lorrevia.Utils;
using UnityEngine;

public class GameHudDebug : MonoBehaviour
{
    UIProgressBar sanity;
    UIProgressBar stamina;
    UIProgressBar health;
    UIProgressBar battery;
    UIProgressBar monster;
    UILabel distanceToMonster;
    UILabel distanceToMonster2;
    UIProgressBar monsterLightResist;
    UILabel distanceToTape;
    UILabel monsterState;
    /// <summary>
    /// OnEnable runs before Start on first activation, before any widget is found. This flag makes
    /// only later re-enables restart the update loop.
    /// </summary>
    bool started = false;

    UILabel monsterEnduranceLabel;

    void Start()
    {
        started = true;
        sanity = SceneUtils.GetChildWithSuffix(this.gameObject, "Sanity").GetComponent<UIProgressBar>();
        stamina = SceneUtils.GetChildWithSuffix(this.gameObject, "Stamina").GetComponent<UIProgressBar>();
        health = SceneUtils.GetChildWithSuffix(this.gameObject, "Health").GetComponent<UIProgressBar>();
        battery = SceneUtils.GetChildWithSuffix(this.gameObject, "Battery").GetComponent<UIProgressBar>();
        monster = SceneUtils.GetChildWithSuffix(this.gameObject, "Monster").GetComponent<UIProgressBar>();

        var m = SceneUtils.GetChildWithSuffix(this.gameObject, "MonsterLightResistance");
        monsterLightResist = m.GetComponent<UIProgressBar>();
        // The endurance label is looked up inside the light-resistance bar's object, not by its
        // own suffix.
        monsterEnduranceLabel = m.GetComponentInChildren<UILabel>();

        distanceToMonster = SceneUtils.GetChildWithSuffix(this.gameObject, "Distance").GetComponentInChildren<UILabel>();
        var g2 = SceneUtils.GetChildWithSuffix(this.gameObject, "Distance2");
        distanceToMonster2 = g2.GetComponentInChildren<UILabel>();
        var g3 = SceneUtils.GetChildWithSuffix(this.gameObject, "MonsterState");
        monsterState = g3.GetComponentInChildren<UILabel>();
        var g4 = SceneUtils.GetChildWithSuffix(this.gameObject, "Distance3");
        distanceToTape = g4.GetComponentInChildren<UILabel>();

        var stats = StageScript.Instance.LocalCharacter.Data;
        // For the monster team, the survivor bars and the second distance row are hidden. The grid
        // is then repositioned so the layout is recomputed without them.
        if (stats.Team == Teams.Monster)
        {
            sanity.gameObject.SetActive(false);
            stamina.gameObject.SetActive(false);
            health.gameObject.SetActive(false);
            battery.gameObject.SetActive(false);
            monster.gameObject.SetActive(false);
            g2.SetActive(false);
        }

        var grid = GetComponent<UIGrid>();
        grid.Reposition();

        StartCoroutine(updateWidgets());
    }

    void OnEnable()
    {
        if (started)
            StartCoroutine(updateWidgets());
    }

    System.Collections.IEnumerator updateWidgets()
    {
        // Null when the local character's data is not SurvivorData, which selects the monster
        // branch below. Both data references are captured once, when the loop starts.
        var player = StageScript.Instance.LocalCharacter.Data as SurvivorData;
        var monsterData = StageScript.Instance.Monster.Data;
        while (true)
        {
            if (player != null)
            {
                health.value = player.Lives.Progress;
                sanity.value = player.Sanity.Progress * (player.Sanity.MaxValue / player.InitialMaxSanity);
                // Stamina is scaled against a fixed 6. With Progress 1 and MaxValue 3, the bar
                // reads 0.5.
                stamina.value = player.Stamina.Progress * (player.Stamina.MaxValue / 6f);
                battery.value = player.BatteryLife.Progress;
                // Visibility can exceed the 0–1 bar range, so it is clamped.
                monster.value = Mathf.Clamp01(player.CurrentMonsterVisibility);

                distanceToMonster.text = "Distance to monster: " + Vector3.Distance(player.Controller.transform.position, StageScript.Instance.Monster.transform.position);
                var monsterMovement = StageScript.Instance.Monster.Movement as MonsterBotEntityMovement;
                if (monsterMovement != null)
                {
                    monsterState.text = "Monster State: " + monsterMovement.State;
                }
                // While the monster is in the Catch state, the nearest-survivor distance is not
                // computed and the row is cleared.
                if (monsterData.State != MonsterData.MonsterStates.Catch)
                {
                    float distance;
                    // Only the out distance is used; the returned survivor is discarded.
                    monsterData.Controller.GetNearestCatchableSurvivor(false, out distance);
                    distanceToMonster2.text = "Monster Distance to nearest survivor: " + distance;
                }
                else
                {
                    distanceToMonster2.text = string.Empty;
                }

                var goal = StageScript.Instance.GetNearestGoal(player.Controller.transform.position);
                // When no goal is found, the goal label keeps its previous text.
                if (goal != null)
                    distanceToTape.text = "Distance to goal: " + Vector3.Distance(player.Controller.transform.position, goal.transform.position);
            }
            else
            {
                float distance;
                monsterData.Controller.GetNearestCatchableSurvivor(false, out distance);
                distanceToMonster.text = "Distance to nearest survivor: " + distance;

                monsterData.Controller.GetNearestTotemSpawn(out distance);
                distanceToTape.text = "Distance to nearest totem: " + distance;

                // Cleared on each tick and rebuilt by appending one "gamertag:state" entry per
                // survivor whose movement is a bot movement. Other survivors are skipped.
                monsterState.text = string.Empty;
                
                foreach(var p in StageScript.Instance.Survivors)
                {
                    var movement = p.Movement as SurvivorBotEntityMovement;
                    if (movement == null)
                        continue;

                    monsterState.text += p.Selection.Gamertag + ":" + movement.State + "   ";
                }
            }

            // The label shows the endurance maximum, while the bar below shows its current
            // progress.
            monsterEnduranceLabel.text = "Monster Endurance: " + StageScript.Instance.Monster.Data.Endurance.MaxValue;
            monsterLightResist.value = monsterData.Endurance.Progress;

            // WaitForSeconds uses scaled time, so updates halt while timeScale is 0.
            yield return new WaitForSeconds(0.05f);
        }
    }
}
