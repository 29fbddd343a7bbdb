/*
 * Creates a pheromone zone that destroys itself after PheromonesDuration seconds (60 by default).
 * It hides its Effect from non-monster players and calls EnteredPheromones on any survivor that
 * enters its trigger.
 */
using UnityEngine;

public class Pheromones : MonoBehaviour
{
    float startTime;
    public GameObject Effect;

    public float PheromonesDuration = 60;

    private void Start()
    {
        this.startTime = Time.time;

        // Only the monster's player sees the effect.
        if (!StageScript.Instance.LocalCharacter.IsMonster && this.Effect != null)
        {
            this.Effect.SetActive(false);
        }
        StartCoroutine(this.UpdateLight());
    }

    private void OnTriggerEnter(Collider collider)
    {
        var body = collider.GetComponent<SurvivorController>();
        if (body != null)
        {
            body.EnteredPheromones();
        }
    }

    private System.Collections.IEnumerator UpdateLight()
    {
        // Self-destruction runs on scaled time, so pausing time delays it.
        yield return new WaitForSeconds(this.PheromonesDuration);

        Destroy(this.gameObject);
    }
}
