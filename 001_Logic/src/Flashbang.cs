/*
 * Throws a flashbang forward with a random spin. After 1.5 seconds it hits the stage monster if
 * the monster is within 18 units and not invisible, spawns the explosion prefab and destroys
 * itself. Init supplies the survivor passed to the hit.
 */
using System.Collections;
using UnityEngine;
using Lorrevia.Utils;

public class Flashbang : MonoBehaviour
{
	public GameObject ExplosionPrefab;

	float startTime;
    SurvivorController survivor;

	void Start ()
	{
		startTime = Time.time;
		var rb = GetComponent<Rigidbody>();
		if (rb != null)
		{
			// Yaw is picked between -10° and +10° around forward, then lifted by 0.5–0.6 upward
			// before normalizing, so the impulse is always 9 along that direction.
			var dir = Quaternion.Lerp(
				Quaternion.AngleAxis(-10f, Vector3.up),
				Quaternion.AngleAxis(10f, Vector3.up), Random.value) * transform.forward + Vector3.up * Random.Range(0.5f, 0.6f);
			dir.Normalize();
			rb.AddForce(dir * 9f, ForceMode.Impulse);
			// Integer Random.Range excludes its upper bound, so each torque is 3 to 7.
			rb.AddRelativeTorque(Vector3.right * Random.Range(3, 8));
			rb.AddRelativeTorque(Vector3.up * Random.Range(3, 8));
		}

        StartCoroutine(UpdateLight());
    }

    public void Init(SurvivorController survivor)
    {
        this.survivor = survivor;
    }

    IEnumerator UpdateLight()
    {
        yield return new WaitForSeconds(1.5f);

        if (Vector3.Distance(StageScript.Instance.Monster.transform.position, this.transform.position) < 18f &&
            !StageScript.Instance.Monster.Data.IsInvisible)
        {
            StageScript.Instance.Monster.Data.FlashbangHit(survivor);
        }

        if (ExplosionPrefab != null)
        {
            Instantiate(ExplosionPrefab, transform.position, Quaternion.identity);
        }

        Destroy(gameObject);
    }

	void OnDestroy()
	{
	}
}
