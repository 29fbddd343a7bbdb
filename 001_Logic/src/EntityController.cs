/*
 * Abstract base for player and bot characters that ties a PlayerSelection, EntityData,
 * EntityMovement and the CharacterBody together. Each frame Update finds an interactable object
 * through the subclass and passes it to the body, updates the data, and once a second logs the
 * position and adds to the walked distance. CheckNoise raises OnNoiseDetected for noises in range
 * of types the subclass can hear. Awake caches movement and body, so SetSelection, which writes
 * into Body, must come after Awake and before the body starts; subclasses must call SetEntityData
 * before Update or the team properties are used.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public abstract class EntityController : MonoBehaviour
{
	protected byte playerSlot;
	private bool isLocal;

	protected PlayerSelection playerSelection;
    protected EntityData characterData;
    protected EntityMovement characterMovement;
    protected NetworkPlayerTransform networkTransform;
    private CharacterBody body;
    protected float walkedDistance = 0;
    private float lastLog = 0;

	/// <summary>
	/// Preallocated for 1800 entries, which at one entry per second from Update covers 30 minutes
	/// before the list grows.
	/// </summary>
	private List<PlayerPositionLog> positionLog = new List<PlayerPositionLog>(1800);

	public byte PlayerSlot { get { return playerSlot; } }
	public bool IsLocal { get { return isLocal; } }
	public PlayerSelection Selection { get { return playerSelection; } }

	public virtual void SetSelection(PlayerSelection ps)
	{
		playerSelection = ps;
		// Clothing and flashlight choices are copied into the body here; CharacterBody.Start reads
		// them only once.
		this.isLocal = ps.Type == PlayerSelection.PlayerType.Local;
		this.playerSlot = ps.Slot;
		Body.Clothing = ps.Clothing;
		Body.Flashlight = ps.Flashlight;
		Body.FlashlightSkin = ps.FlashlightSkin;
	}

    public virtual void Init()
    {
        Data.Init();
    }

	protected virtual void SetEntityData(EntityData data)
	{
		this.characterData = data;
	}

	public bool IsSurvivor { get { return Data.IsSurvivor; } }
	public bool IsMonster { get { return Data.IsMonster; } }

	public EntityData Data { get { return characterData; } }
	public EntityMovement Movement { get { return characterMovement; } }
	public NetworkPlayerTransform NetworkTransform { get { return networkTransform; } }

	public void SetNetworkTransform(NetworkPlayerTransform npt)
	{ 
		this.networkTransform = npt;
	}

    public bool IsRemote
    {
        get { return characterMovement.IsRemote; }
    }

    public bool IsBot
	{
		// Slots 100 and above are bots.
		get { return playerSlot >= 100; }
	}

	public event Action<Vector3, NoiseTypes, EntityController> OnNoiseDetected;

	public CharacterBody Body
	{
		get { return body; }
	}

	public bool CanMove
	{
		get
		{
			return characterData.CanMove;
		}
	}

	public bool FreeLook
	{
		get { return this.characterData.FreeLook; }
	}

	public virtual Vector3? LookAtPoint
	{
		get { return null; }
	}

	public List<PlayerPositionLog> PositionLog
	{
		get { return this.positionLog; }
	}	

	protected virtual void Awake()
	{
		characterMovement = GetComponent<EntityMovement>();
		body = GetComponent<CharacterBody>();
	}

	protected virtual void Start()
	{
		body.CheckStart();
	}

	protected abstract GameObject CheckInteractableObject(Vector3 cameraPosition);
	protected abstract void Interact();
	protected Vector3 lastDistanceCheck = Vector3.zero;

    /// <summary>
    /// Adds the distance between the current and last positions, compared through _XZ(). A zero
    /// last position means no sample yet, so a character standing exactly at the origin is not
    /// counted. Being called once a second, it sums straight lines between samples.
    /// </summary>
    protected void updateWalkDistance()
    {
        var position = transform.position;

        if(lastDistanceCheck != Vector3.zero)
        {
            walkedDistance += Vector2.Distance(position._XZ(), lastDistanceCheck._XZ());
        }

        lastDistanceCheck = position;
    }

	protected virtual void Update()
	{
		updateInteraction();
        characterData.Update();

        // Logging and walk distance run at most once a second, driven by Time.time.
        if(Time.time - lastLog >= 1)
        {
            lastLog = Time.time;
            AddLog();
            updateWalkDistance();
        }   
	}

	protected virtual float InteractionDistance
	{
		get { return 1.5f; }
	}

	/// <summary>
	/// The interactable object is cleared every frame and set again only when movement implements
	/// ICameraMovement and the subclass finds a target. The target point is the hit on the
	/// interaction layer within InteractionDistance, or else the collider's bounds centre.
	/// </summary>
	void updateInteraction()
	{
		Body.ClearInteractableObject();
		ICameraMovement cameraMovement = characterMovement as ICameraMovement;
		if (cameraMovement != null)
		{
			Camera camera = cameraMovement.Camera;
			GameObject intObj = CheckInteractableObject(camera.transform.position);
			if (intObj != null)
			{
				Vector3 camPos = camera.transform.position;
				Vector3 end = intObj.transform.position;
				Collider collider = intObj.GetComponent<Collider>();
				if (collider != null)
				{
					end = collider.bounds.center;
				}
				RaycastHit raycastHit;
				Vector3 point = end;
				if (Physics.Raycast(new Ray(camPos, end - camPos), out raycastHit, InteractionDistance, 1 << GameGlobals.LayerInteraction))
				{
					point = raycastHit.point;
				}
				Body.SetInteractableObject(intObj, point, camPos);
			}
		}

		if (Body.InteractableObject != null && Movement.Interact)
		{
			Interact();
		}
	}

	/// <summary>
	/// Radius is the team's base radius × hearFactor ÷ stealthFactor. With a base of 10, hear 1 and
	/// stealth 2 it is 5, so a noise 4 away is reported and one 6 away is not.
	/// </summary>
	public void CheckNoise(Vector3 position, NoiseTypes type, EntityController source, float stealthFactor = 1f, float hearFactor = 1f)
	{
		if(!CanHearNoiseType(type))
		{
			return;
		}

		float noiseRadius = GameGlobals.GetNoiseRadius(type, Data.Team) * hearFactor / stealthFactor;
		float distance = Vector3.Distance(this.transform.position, position);
		if (distance <= noiseRadius)
		{
			if (OnNoiseDetected != null)
			{
				OnNoiseDetected(position, type, source);
			}
		}
	}

	protected abstract bool CanHearNoiseType(NoiseTypes type);

	protected void AddLog(LogEvent eventType = LogEvent.None)
	{
		// The alive flag is always true for monsters; for survivors it is IsAlive, which needs
		// Data to be a SurvivorData.
		positionLog.Add(new PlayerPositionLog(Time.time, transform.position, (Data.IsMonster || (Data.IsSurvivor && ((SurvivorData)Data).IsAlive)), eventType));
	}

	public virtual void GameStarted() {}
	public virtual void GameEnded(StageScript.EndStageReasons endReason) {}
}
