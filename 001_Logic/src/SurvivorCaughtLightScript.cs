/*
 * Light on a survivor that starts off at zero intensity. When there is no stage, or the local
 * character is a non-monster, it is shown through DimLightScript.SetVisible when the survivor is
 * caught and hidden on release or death.
 */
using UnityEngine;

class SurvivorCaughtLightScript : DimLightScript
{
	private SurvivorController survivor;

	override protected void Awake()
	{
		base.Awake();
		survivor = GetComponentInParent<SurvivorController>();
		light.enabled = false;
		light.intensity = 0.0f;
	}

	private void Start()
	{
		if (BaseStageScript.HasInstance)
		{
			// Monsters and spectators without a local character never subscribe, so the light
			// stays off for them.
			if (!StageScript.Instance.HasLocalCharacter || StageScript.Instance.LocalCharacter.IsMonster)
			{
				return;
			}
		}

		survivor.Data.OnCaught += Data_OnCaught;
		survivor.Data.OnReleased += Data_OnReleased;
		survivor.Data.OnDie += Data_OnDie;
	}

	private void Data_OnDie()
	{
		SetVisible(false);
	}

	private void Data_OnReleased()
	{
		SetVisible(false);
	}

	private void Data_OnCaught()
	{
		SetVisible(true);
	}

}
