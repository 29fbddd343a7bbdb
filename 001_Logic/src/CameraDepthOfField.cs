using UnityEngine;

using UnityStandardAssets.CinematicEffects;

using DepthOfField = UnityStandardAssets.CinematicEffects.DepthOfField;
/// <summary>
/// Drives the DepthOfField focus each frame from the ending, the local character's state, or
/// spherecasts toward obstacles ahead, smoothing every change.
/// </summary>
class CameraDepthOfField : MonoBehaviour
{
	private DepthOfField dof; // core of the camera depth of field effect
	private EntityController localCharacter; // local player
	
	private DepthOfField.FocusSettings focusSettings; // settings for dof
	
	private float dofDistanceLerp; // used to interpolate between distance values
	private float dofRangeLerp; // used to interpolate between range values
	private float dofFarFalloffLerp; // used to interpolate between falloff
	private float dofNearFalloffLerp; // used to interpolate between falloff
	private float dofFarBlurRadiusLerp;

	// default/idle values
	private const float DefaultTargetDistance = 15;
	private const float DefaultTargetRange = 20;
	private const float DefaultFarBlurRadius = 2.5f; // used when close to an object
	private const float MaxFarBlurRadius = 18; // used if far away
	private const float MinTargetRange = 2;
	private const float DefaultNearFalloff = 5;
	private const float MinNearFalloff = 2;
	private const float DefaultFarFalloff = 10;
	
	// caught state
	private const float CaughtTargetDistance = 1;
	private const float CaughtTargetRange = 1;
	private const float CaughtFarFalloff = 2;

	// artifact ending
	private const float EndingArtifactTargetDistance = 5;
	private const float EndingArtifactTargetRange = 2;
	private const float EndingArtifactFarFalloff = 1;
	private const float EndingArtifactNearFalloff = 1;
	
	// monster ending
	private const float EndingMonsterTargetDistance = 1.5f;
	private const float EndingMonsterTargetRange = 1;
	private const float EndingMonsterFarFalloff = 2;
	
	// survivor ending
	private const float EndingSurvivorTargetDistance = 4;
	private const float EndingSurvivorTargetRange = 2;
	private const float EndingSurvivorFarFalloff = 2;
	
	
	private bool isEnding = false;
	private EndingTypes endingType;
	public enum EndingTypes
	{
		Artifact,
		Monster,
		Survivors
	}


	void Awake()
	{
		dof = GetComponent<DepthOfField>();
		if(dof == null)
			Debug.LogWarning("Depth of field component not found!");
		
		// FocusSettings is copied here; edits reach the effect only when written back at the end
		// of LateUpdate.
		focusSettings = this.dof.focus; 
		
		focusSettings.farBlurRadius = DefaultFarBlurRadius;
		focusSettings.nearBlurRadius = 22;
	}
	
	
	void Start ()
	{
		localCharacter = StageScript.Instance.LocalCharacter; // find out which character we are controlling
	}
	
	// should be called by the ending cinematic, since we don't handle endings here
	public void SetEnding (EndingTypes endingType)
	{
		isEnding = true;
		this.endingType = endingType;
	}
	
	void LateUpdate ()
	{
		if(!dof.enabled)
			return;

		// initial defaults
		float targetDistance = DefaultTargetDistance;
		float targetRange = DefaultTargetRange;
		float nearFalloff = DefaultNearFalloff;
		float farFalloff = DefaultFarFalloff;
		float farBlurRadius = DefaultFarBlurRadius;

		
		bool updateDefaults = true;
		
		// handle ending
		if(isEnding)
		{
			switch(endingType)
			{
				case EndingTypes.Monster: 
					targetDistance = EndingMonsterTargetDistance;
					// A near falloff of 100 makes the near blur fade over a long distance, so it
					// stays soft in front of the focus plane.
					nearFalloff = 100;
					targetRange = 1;
					farFalloff = 2;
					farBlurRadius = MaxFarBlurRadius;
					updateDefaults = false;
					break;
				case EndingTypes.Artifact:
					targetDistance = EndingArtifactTargetDistance;
					nearFalloff = EndingArtifactNearFalloff;
					targetRange = EndingArtifactTargetRange;
					farFalloff = EndingArtifactFarFalloff;
					farBlurRadius = MaxFarBlurRadius;
					updateDefaults = false;
					break;
				case EndingTypes.Survivors:
					targetDistance = EndingSurvivorTargetDistance;
					nearFalloff = 100;
					targetRange = EndingSurvivorTargetRange;
					farFalloff = EndingSurvivorFarFalloff;
					farBlurRadius = MaxFarBlurRadius;
					updateDefaults = false;
					break;
			}
			focusSettings.farBlurRadius = farBlurRadius;
			focusSettings.focusPlane = targetDistance;
			focusSettings.range = targetRange;
			focusSettings.farFalloff = farFalloff;
			focusSettings.nearFalloff = nearFalloff;
		}
		
		// survivor states
		if (localCharacter.IsSurvivor)
		{
			var survivor = localCharacter as SurvivorController;
			switch (survivor.Data.State)
			{
				case SurvivorData.SurvivorStates.Caught:case SurvivorData.SurvivorStates.Intro:
					targetDistance = CaughtTargetDistance;
					nearFalloff = 100;
					targetRange = CaughtTargetRange;
					farFalloff = CaughtFarFalloff;
					farBlurRadius = MaxFarBlurRadius;
					updateDefaults = false;
					break;
			}
		}
		else if (localCharacter.IsMonster) // local Player is the 'Monster'
		{
			var monster = localCharacter as MonsterController;
			switch (monster.Data.State)
			{
				case MonsterData.MonsterStates.Catch:case MonsterData.MonsterStates.Intro:
					targetDistance = CaughtTargetDistance;
					nearFalloff = 100;
					targetRange = CaughtTargetRange;
					farFalloff = CaughtFarFalloff;
					farBlurRadius = MaxFarBlurRadius;
					updateDefaults = false;
					break;
				case MonsterData.MonsterStates.PlacingTotem:
					targetDistance = CaughtTargetDistance;
					nearFalloff = 100;
					targetRange = CaughtTargetRange;
					farFalloff = DefaultFarFalloff;
					farBlurRadius = MaxFarBlurRadius;
					updateDefaults = false;
					break;
			}
		}
		
		// The obstacle probe runs only when no ending or special state has set the focus.
		if (updateDefaults)
		{
			RaycastHit hit;
			
			bool didHit = false;
			
			// for runtime, we use a spherecast to find out how far away our target is so we can modulate the dof parameters when close to obstacles
			if (Physics.SphereCast(transform.position - transform.forward * 0.2f, 0.3f, transform.forward,
				out hit,
				DefaultTargetDistance, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCharacter))
			{
				// when we detect target too close, adjust parameters to reveal a larger area but blur out the surroundings
				didHit = true;
			}
			else if (Physics.SphereCast(transform.position + transform.forward * DefaultTargetDistance * 0.25f, 0.5f, transform.forward,
				out hit,
				DefaultTargetDistance * 0.75f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCharacter))
			{
				// we detect target too close, adjust parameters to reveal a larger area but blur out the surroundings, this is the extended one when nothing too close
				didHit = true;
			}
			
			if (didHit)
			{
				// The distance from the second cast is measured from its own start, so the focus
				// lands a quarter of the default distance short of the object.
				targetDistance = hit.distance;
				
				
				// Example: a hit at 7.5 gives 0.5, so range 11, near falloff 3.5 and far blur
				// radius about 10.25.
				float targetNormalized = targetDistance / DefaultTargetDistance;
				
				targetRange = Mathf.Lerp(MinTargetRange, DefaultTargetRange, targetNormalized);
				nearFalloff = Mathf.Lerp(MinTargetRange, DefaultNearFalloff, targetNormalized);
				farBlurRadius = Mathf.Lerp(MaxFarBlurRadius, DefaultFarBlurRadius, targetNormalized);
			}
		}
		
		
		// interpolate between current and target values for smooth transition
		focusSettings.farBlurRadius = Mathf.SmoothDamp(focusSettings.farBlurRadius, farBlurRadius, ref dofFarBlurRadiusLerp, 0.15f);
		// All values ease with a 0.15 second smooth time; each keeps its own velocity field, so
		// they must not share one.
		focusSettings.focusPlane = Mathf.SmoothDamp(focusSettings.focusPlane, targetDistance, ref dofDistanceLerp, 0.15f);
		focusSettings.range = Mathf.SmoothDamp(focusSettings.range, targetRange, ref dofRangeLerp, 0.15f);
		focusSettings.farFalloff = Mathf.SmoothDamp(focusSettings.farFalloff, farFalloff, ref dofFarFalloffLerp, 0.15f);
		focusSettings.nearFalloff = Mathf.SmoothDamp(focusSettings.nearFalloff, nearFalloff, ref dofNearFalloffLerp, 0.15f);

		this.dof.focus = focusSettings; 
	}
}
