/*
 * Replays one character's recorded position log on a top-down map and keeps a gamerpic icon pinned
 * to it on an NGUI texture. Init must run before Start: it loads the clothing, voice and power
 * sounds, tints the mesh, and creates the gamerpic under the target texture. Start then runs the
 * Replay coroutine. It advances a clock by frame time times the timescale, moves the mesh between
 * log entries, and calls ShowIcon for each entry that carries an event; ShowIcon plays a sound and
 * drops a marker sprite. The static icon depth counter is shared by every instance, so markers
 * from all characters stack in the order they appear.
 */
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Game;
using Lorrevia.GameUtils.Config;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;

internal class CharacterReplay : MonoBehaviour
{
	private EntityController entity;
	private float startTime;
	private float timescale = 1f;

    static private readonly Color MonsterColor = Color.red;
    static private readonly Color PlayerAliveColor = new Color( 0.7f, 1f, 0f );
    static private readonly Color PlayerAliveAltColor = new Color( 0.3f, 0.7f, 0f );
    static private readonly Color PlayerGhostColor = Color.cyan;
    static private readonly Color PlayerGhostAltColor = new Color(0f, 0.3f, 1);

    /// <summary>
    /// Shader property ID for _Color, looked up by the first Init and then shared by all instances;
    /// -1 means it has not been looked up yet.
    /// </summary>
    static private int ColorID = -1;
    /// <summary>
    /// Index -1 marks the monster and gets red. Survivors blend from the base color toward the alt
    /// color by index / 4, so index 0 gets the base, index 2 the halfway color and index 4 the alt.
    /// The alive flag picks the green pair or the blue ghost pair.
    /// </summary>
    public static Color GetColor( int index, bool alive )
    {
        if ( index == -1 )
            return MonsterColor;

        if ( alive )
            return Color.Lerp( PlayerAliveColor, PlayerAliveAltColor, index / 4f );
        else
            return Color.Lerp( PlayerGhostColor, PlayerGhostAltColor, index / 4f );
    }

	public AudioClip DefaultIconSound;
    public AudioClip TapePickedSound;
    public AudioClip ScareSound;
    public AudioClip TotemSound;
    
	private const string GenericMonsterGamerpicPath = "UI/Replay/Monster";
	private const string GenericSurvivorGamerpicPath = "UI/Replay/Survivor";
	private int playerIndex;
	private Material material;
	private const int GamerpicDepth = 200;

	private const int EventIconDepth = 20;

	private UISprite gamerpicBorder;

	private ClothingResources resources;
	private CharacterDefinition characterDefinition;
	private SurvivorSounds survivorSounds;
	private MonsterSounds monsterSounds;
	private MonsterPowerSounds monsterPowerSounds;
	private AudioSource aSource;

	private UITexture targetTexture;
	private GameObject iconInstance;
	private Camera targetCamera;

	/// <summary>
	/// Raised by each ShowIcon and reset by every Init, so each new marker from any character sorts
	/// above the earlier ones.
	/// </summary>
	private static int currentIconDepth = 0;

	/// <summary>
	/// Index is the survivor slot used for tint and depth, or -1 for the monster. The gamerpic
	/// depth is 200 + index * 2 and the border depth is 21 + index * 2, so index 1 gives 202 and
	/// 23.
	/// </summary>
	public void Init(EntityController entity, float startTime, float timescale, int index, UITexture targetTexture, Camera targetCamera)
	{
		this.resources = CharacterManager.LoadClothingResources(entity.Selection.Clothing);
		this.characterDefinition = CharacterManager.GetCharacter(entity.Selection.Clothing.CharacterId);

		this.survivorSounds = this.resources.VoicePack.GetComponent<SurvivorSounds>();
		this.monsterSounds = this.resources.VoicePack.GetComponent<MonsterSounds>();
		this.monsterPowerSounds = Resources.Load<MonsterPowerSounds>(MonsterPowerSounds.ResourcePath);

		currentIconDepth = 0;

        if (ColorID < 0)
            ColorID = UnityEngine.Shader.PropertyToID("_Color");

		this.timescale = timescale;
		this.startTime = startTime;
		this.entity = entity;
		this.playerIndex = index;
		// Reading material gives this renderer its own material copy, so each character's tint
		// stays separate.
		this.material = GetComponentInChildren<MeshRenderer>().material;
		this.material.SetColor(ColorID, GetColor(index, true));
		
		var iconPrefab = Resources.Load<GameObject>("Replay/Icon");
		this.targetTexture = targetTexture;
		this.targetCamera = targetCamera;
        iconInstance = NGUITools.AddChild(targetTexture.gameObject, iconPrefab);
        UITexture icon = iconInstance.GetComponent<UITexture>();
        icon.depth = GamerpicDepth + index * 2;
		// The gamerpic comes from the signed-in main gamer for a local entity and from the network
		// player's gamer for a remote human. Bots, or a game with no network manager, get the
		// team's generic picture. A local entity with no gamer gets no texture set here.
		if (entity.IsLocal)
        {
            if (PlayerProgressManager.Initialized == true && GameManager.MainPlayerIndex.HasValue)
            {
				Lorrevia.Game.ISignedInGamer gamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
				if (gamer != null)
					icon.mainTexture = gamer.GetTexture(GamerTextureSize.Size64);
           }
        }
        else if (MilkNetworkManager.singleton != null && !entity.IsBot)
        {
			MilkNetworkPlayerBehaviour player = MilkNetworkManager.singleton.GetPlayerFromSlot(entity.PlayerSlot);
            if (player != null && player.Gamer != null)
            {
                icon.mainTexture = player.Gamer.GetTexture(GamerTextureSize.Size64);
            }
        }
        else
        {
            icon.mainTexture = Resources.Load<Texture>( this.entity.Data.Team == Teams.Monster ? GenericMonsterGamerpicPath : GenericSurvivorGamerpicPath );
        }
		var borderTransform = SceneUtils.GetChild(iconInstance, "Border");
        if (borderTransform != null)
        {
			this.gamerpicBorder = borderTransform.GetComponent<UISprite>();
			// The border starts red. For survivors, Replay recolors it every frame by alive state,
			// so only the monster's border stays red.
			this.gamerpicBorder.color = MonsterColor;
			this.gamerpicBorder.depth = EventIconDepth + 1 + index * 2;
        }

		iconInstance.transform.localPosition = Vector3.zero;
		iconInstance.transform.localRotation = Quaternion.identity;
		iconInstance.transform.localScale = Vector3.one;
	}

	private void Start()
	{
		this.aSource = gameObject.GetComponent<AudioSource>();
		StartCoroutine(Replay());
	}

	/// <summary>
	/// Walks the log with an index that only moves forward, which relies on entries being in rising
	/// Time order.
	/// </summary>
	private IEnumerator Replay()
	{
		float time = startTime;
		var log = this.entity.PositionLog;

        if (log.Count == 0)
            yield break;

        // The replay stops once this entity's last entry, at its last log time, has been shown, so
        // one character can finish before the others.
        float maxTime = log[log.Count - 1].Time;

        int index = 0;
		// Keeps going until the clock passes the last entry and the index has reached it, so the
		// final frame still places the character at its last position and fires its last events.
		while( time < maxTime || index < log.Count - 1)
		{
			// Catches up over every entry whose time has passed, so a large frame step at a high
			// timescale still fires the icon of each skipped entry.
			while (index < log.Count - 1)
			{
				if (time >= log[index + 1].Time)
				{
					index++;

					if (log[index].Event != LogEvent.None)
						ShowIcon(log[index], GetColor(playerIndex, entity.PositionLog[index].Alive));
				}
				else break;
			}

			var currentPosition = this.entity.PositionLog[index];
			var currentColor = GetColor(playerIndex, currentPosition.Alive);

            if (gamerpicBorder != null && entity.IsSurvivor)
				gamerpicBorder.color = currentColor;

			// Interpolates by clock time: entries at 10 and 12 with the clock at 11 put the mesh
			// halfway. If the next entry is a teleport, the mesh holds at the current point
			// instead of sliding across the jump.
			if (index < log.Count - 1)
			{
				var nextPosition = this.entity.PositionLog[index + 1];
				if (nextPosition.Event != LogEvent.Teleport)
				{
					transform.position = Vector3.Lerp(currentPosition.Position, nextPosition.Position, Mathf.InverseLerp(currentPosition.Time, nextPosition.Time, time));
				}
				else
				{
					transform.position = currentPosition.Position;
				}
			}
			else
			{
				transform.position = currentPosition.Position;
			}

			transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up);
			// Pulses the size by up to 20 percent. Frequency runs from 0.8 for index 0, and for
			// the monster because InverseLerp clamps -1 to 0, up to 1.6 for index 4. Adding index
			// shifts the phase.
			var scaleVariation = Mathf.Sin(time * Mathf.Lerp(0.8f, 1.6f, Mathf.InverseLerp(0f, 4f, playerIndex)) + index) * 0.2f;
			transform.localScale = Vector3.one * (1f + scaleVariation);

            material.SetColor(ColorID, currentColor);

			// Maps the 0..1 viewport point to a position centered on the texture: on a 512-wide
			// texture, x 0.75 gives 128 right of center.
			var viewPoint = targetCamera.WorldToViewportPoint(transform.position);
			iconInstance.transform.localPosition = new Vector3(targetTexture.width * (0.0f - 0.5f + viewPoint.x),
													  targetTexture.height * (0.0f + viewPoint.y - 0.5f),
					                                  0f);
			yield return null;
            // The clock advances after the yield, so the first frame shows the state at startTime.
            time += Time.deltaTime * timescale;
		}
	}
    
	/// <summary>
	/// Picks the sprite name, marker scale, sound and pitch from the event. Events that leave icon
	/// null show and play nothing: the SpeedBoost and PlaceTotem powers, or a power event on a
	/// character that isn't a monster.
	/// </summary>
	private void ShowIcon(PlayerPositionLog position, Color color)
	{
		Vector3 viewPoint = targetCamera.WorldToViewportPoint(position.Position);

		string icon = null;
		float scale = 1f;
		AudioClip sound = DefaultIconSound;
		float pitch = 1.2f;
		bool forceSound = false;

		switch(position.Event) {
			case LogEvent.Die:
                icon = "IconDead";
				sound = survivorSounds.Scream.PickOne();
				forceSound = true;
                break;
			case LogEvent.FinaleKey:
                icon = "IconSigil";
                break;
			case LogEvent.MonsterPower1:
			case LogEvent.MonsterPower2:
			case LogEvent.MonsterPower3:
			case LogEvent.MonsterPower4:
				var monsterCharacter = this.characterDefinition as MonsterDefinition;
				if (monsterCharacter != null)
				{
					// The event's offset from MonsterPower1 selects which of the monster's power
					// slots fired.
					var powerIndex = position.Event - LogEvent.MonsterPower1;
					var power = monsterCharacter.GetPower((MonsterPowerIndices)powerIndex);

					switch (power)
					{
						case MonsterPowers.LightsOut:
							icon = "IconBreakLights";
							sound = this.monsterPowerSounds.LightsOut;
							forceSound = true;
							scale = 0.7f;
							break;
						case MonsterPowers.Invisible:
							icon = "IconInvisible";
							sound = this.monsterSounds.InvisibleSounds.PickOne();
							forceSound = true;
							scale = 0.7f;
							break;
						case MonsterPowers.SpeedBoost:
							break;
						case MonsterPowers.Decoy:
							icon = "IconDecoy"; scale = 0.7f; break;
						case MonsterPowers.PlaceTotem:
							break;
					}
					
				}
                break;
            case LogEvent.Caught: icon = "IconGrab";
                sound = survivorSounds.Scream.PickOne();
                forceSound = true;
                break;
            case LogEvent.Panic: icon = "IconPanic";
                sound = survivorSounds.Scream.PickOne();
                forceSound = true;
                break;
            case LogEvent.Scream: icon = "IconScareMore"; 
				sound = survivorSounds.Scream.PickOne();
                forceSound = true;
                break;
            case LogEvent.Teleport: icon = "IconTeleport"; scale = 0.7f; pitch = 1f; break;
            case LogEvent.DisableTotem: icon = "IconTotem"; break;
            case LogEvent.PlaceTotem: sound = TotemSound; forceSound = true; icon = "IconTotem"; break;
            
            case LogEvent.Tape: sound = TapePickedSound; forceSound = true; icon = "IconTape";  break;
            case LogEvent.Egg: sound = TapePickedSound; forceSound = true; icon = "IconPrism";    break;
            case LogEvent.CombinationLock: sound = TapePickedSound; forceSound = true; icon = "IconLock";   break;
            case LogEvent.Book: sound = TapePickedSound; icon = "IconBook";   break;
            case LogEvent.Ritual: sound = TapePickedSound; icon = "IconRitual"; break;
            case LogEvent.Scare: sound = ScareSound; forceSound = true; icon = "IconScare";           break;

            default: icon = "IconScare"; pitch = 1f; break;
		}
		
		if (icon == null)
			return;


		if (aSource != null && sound != null)
		{
			// A sound that isn't forced plays only when the source is idle, while a forced one
			// cuts off whatever is playing.
			if (!aSource.isPlaying || forceSound)
			{
				aSource.clip = sound;
				// Pitch gets up to 0.1 of random change either way. Pan maps viewport x 0 to full
				// left and x 1 to full right.
				aSource.pitch = pitch + Random.Range(-0.1f, 0.1f);
				aSource.Play();
				aSource.panStereo = viewPoint.x * 2 - 1;
			}
		}

		var iconPrefab = Resources.Load<GameObject>("Replay/Marker");
		var iconInstance = NGUITools.AddChild(targetTexture.gameObject, iconPrefab);
        var iconSprite = iconInstance.GetComponent<UISprite>();
		iconSprite.spriteName = icon;
		
		var tintable = SceneUtils.GetComponentInChildrenWithSuffix<UISprite>(iconInstance, "Bg");
        
        if (tintable != null)
        {
            tintable.color = color;
        }

		var allUi = iconInstance.GetComponentsInChildren<UISprite>();
		foreach(var ui in allUi)
		{
			// Offsets each sprite's prefab depth by 20 plus the shared counter, so this marker
			// sits over all earlier markers.
			ui.depth += EventIconDepth + currentIconDepth;
		}

		iconInstance.transform.localPosition = new Vector3
            (
				targetTexture.width * (0.0f - 0.5f + viewPoint.x),
				targetTexture.height * (0.0f + viewPoint.y - 0.5f),
				0f
            );
		iconInstance.transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-15, 15), Vector3.forward);
		// The tween grows the marker to the chosen scale: 0.7 for the smaller power and teleport
		// markers, 1 otherwise.
		iconInstance.GetComponent<TweenScale>().to = new Vector3(scale, scale, scale);
		currentIconDepth ++;
	}
}
