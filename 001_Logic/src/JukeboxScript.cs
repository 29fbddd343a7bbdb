/*
 * Plays music on two child AudioSources and crossfades between them: Play swaps the channels so
 * the old song becomes the alternate channel, puts the new clip on the main channel at zero volume
 * and records fadeStart, and LateUpdate then ramps main up and alternate down over FadeTime,
 * stopping the alternate once silent. The most recently awakened instance is exposed statically,
 * and static helpers set mixer parameters and volumes on MainMixer. Each frame the object also
 * follows the main camera's AudioListener.
 */
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

public class JukeboxScript : MonoBehaviour
{
	private static JukeboxScript instance;

	[Range( 0.1f, 10 )]
	public float FadeTime = 2f;

	public AudioClip StartingSong;

	public AudioMixerGroup MixerGroup;

	public AudioMixerSnapshot Snapshot;

	private float fadeStart;

	private AudioSource[] channels;

	private AudioListener listener;

	public static JukeboxScript Instance => instance;

	public static AudioMixer MainMixer
	{
		get
		{
			// Prefers the mixer of this jukebox's group and falls back to the stage's mixer; null
			// when neither exists.
			if( instance != null && instance.MixerGroup != null )
				return instance.MixerGroup.audioMixer;

			if( BaseStageScript.HasInstance && StageScript.Instance.Mixer != null )
				return StageScript.Instance.Mixer;

			return null;
		}
	}

	private AudioSource MainChannel => channels[0];

	private AudioSource AltChannel => channels[channels.Length - 1];

	public void SetMixerGroup( AudioMixerGroup group )
	{
		foreach( var channel in channels )
		{
			channel.outputAudioMixerGroup = group;
		}
	}

	private void OnDestroy()
	{
		if( instance == this )
		{
			instance = null;
		}
	}

	/// <summary>
	/// Converts decibels to linear gain: 0 dB gives 1, -20 dB gives 0.1.
	/// </summary>
	public static float dBToVolume( float dB )
	{
		return Mathf.Pow( 10.0f, 0.05f * dB );
	}

	/// <summary>
	/// Inverse of dBToVolume: 0.5 gives about -6 dB, while 0 would give negative infinity.
	/// </summary>
	public static float VolumeTodB( float volume )
	{
		return 20.0f * Mathf.Log10( volume );
	}

	public bool IsPlaying => MainChannel.isPlaying;

	public static void SetParamValue( string paramName, float value )
	{
		if( !MainMixer.SetFloat( paramName, value ) )
		{
			Debug.LogWarning( "JukeboxScript - AudioMixer parameter not found: " + paramName );
		}
	}

	public static void SetParamVolume( string paramName, float volume )
	{
		volume = Mathf.Clamp01( volume );
		// Zero is sent as -80 dB because VolumeTodB(0) is negative infinity.
		if( volume <= 0f )
		{
			if( !MainMixer.SetFloat( paramName, -80f ) )
			{
				Debug.LogWarning( "JukeboxScript - AudioMixer parameter not found: " + paramName );
			}
		}
		else if( !MainMixer.SetFloat( paramName, VolumeTodB( volume ) ) )
		{
			Debug.LogWarning( "JukeboxScript - AudioMixer parameter not found: " + paramName );
		}
	}

	public static void SetMusicVolume( float volume )
	{
		SetParamVolume( "MusicVolume", volume );
	}

	public static void SetSoundVolume( float volume )
	{
		SetParamVolume( "SoundVolume", volume );
	}

	public static AudioMixerGroup GetMixerGroup( string groupName )
	{
		var groups = MainMixer.FindMatchingGroups( groupName );
		if( groups != null && groups.Length > 0 ) return groups[0];
		return null;
	}

	public static void ApplyAudioSettings( AudioSource audio )
	{
		// Music ignores listener pause and listener volume, so pausing the AudioListener does not
		// silence it; the source loops, is partly 3D with blend 0.45 and has the highest priority.
		audio.bypassEffects = true;
		audio.bypassListenerEffects = true;
		audio.bypassReverbZones = true;
		audio.ignoreListenerPause = true;
		audio.ignoreListenerVolume = true;
		audio.minDistance = 50f;
		audio.maxDistance = 100f;
		audio.dopplerLevel = 0f;
		audio.rolloffMode = AudioRolloffMode.Linear;
		audio.spread = 200f;
		audio.spatialBlend = 0.450f;
		audio.loop = true;
		audio.priority = 0;
		audio.playOnAwake = false;
	}

	private void Awake()
	{
		// Index 0 is the main channel and the last index the alternate, so swapping them is how a
		// crossfade starts.
		channels = new AudioSource[2];
		for( int j = 0; j < channels.Length; j++ )
		{
			var go = new GameObject( "Channel" + j );
			go.tag = gameObject.tag;
			go.layer = gameObject.layer;
			go.transform.parent = transform;
			go.transform.Reset();
			// Each channel sits half a unit in front of the jukebox, which itself follows the
			// listener.
			go.transform.localPosition = new Vector3( 0f, 0f, 0.5f );
			var audio = go.AddComponent<AudioSource>();
			audio.outputAudioMixerGroup = MixerGroup;
			ApplyAudioSettings( audio );
			channels[j] = audio;
		}

		// Set last, so the most recently awakened jukebox becomes Instance; OnDestroy clears it
		// only if it is still this one.
		instance = this;
	}

	private void Start()
	{
		if( StartingSong != null )
		{
			// Skipped when a clip was already assigned before Start, so an earlier Play call is
			// not overridden.
			if( MainChannel.clip == null )
			{
				Play( StartingSong );
			}
		}
	}

	public void ForcePlay( string resource )
	{
		var clip = Resources.Load<AudioClip>( resource );
		// Only multi-channel clips are accepted. fadeStart is pushed back by FadeTime so
		// LateUpdate computes volume 1 at once and the song starts at full volume with no
		// crossfade.
		if( clip != null && clip.channels > 1 )
		{
			ForceStop();
			MainChannel.clip = clip;
			MainChannel.volume = 1f;
			fadeStart = Time.realtimeSinceStartup - FadeTime;
			MainChannel.Play();
		}
	}

	private void swapChannels()
	{
		var t = channels[1];
		channels[1] = channels[0];
		channels[0] = t;
	}

	[ContextMenu( "Play" )]
	public void Play()
	{
		Play( StartingSong );
	}

	public void Play( AudioClip clip )
	{
		// Asking for the clip already on the main channel does nothing, so repeated calls don't
		// restart the song.
		if( MainChannel.clip == clip ) return;

		if( Snapshot != null )
		{
			Snapshot.TransitionTo( FadeTime );
		}

		var timeSamples = -1;
		// Keeps the playback position so the new song continues at the same point; -1 means
		// nothing was playing.
		if( MainChannel.clip != null && MainChannel.isPlaying )
		{
			timeSamples = MainChannel.timeSamples;
		}

		if( MainChannel.clip != null )
		{
			swapChannels();
		}

		MainChannel.clip = clip;

		if( timeSamples > 0 && MainChannel.clip != null )
		{
			// Wrapped into the new clip's length, e.g. position 300000 in a 200000-sample clip
			// starts at 100000.
			MainChannel.timeSamples = timeSamples % MainChannel.clip.samples;
		}

		// Starts silent; LateUpdate raises it from fadeStart.
		MainChannel.volume = 0f;

		if( clip != null )
		{
			fadeStart = Time.realtimeSinceStartup;
			MainChannel.Play();
		}
	}

	public void Play( string resource )
	{
		var clip = Resources.Load<AudioClip>( resource );
		if( clip != null )
		{
			Play( clip );
		}
	}

	public void ForceStop()
	{
		foreach( var channel in channels )
		{
			channel.Stop();
		}
	}

	[ContextMenu( "Stop" )]
	public void Stop()
	{
		// The alternate is cleared and swapped in as main, so the playing song becomes the
		// alternate and fades out from the restarted fadeStart while the new main has no clip.
		AltChannel.Stop();
		AltChannel.clip = null;
		swapChannels();
		fadeStart = Time.realtimeSinceStartup;
	}

	public void Resume()
	{
		if( MainChannel.clip != null )
		{
			MainChannel.Play();
		}

		if( AltChannel.clip != null )
		{
			AltChannel.Play();
		}
	}

	private void LateUpdate()
	{
		var alt = AltChannel;
		// A faded-out alternate is stopped once it reaches zero so it does not keep playing
		// silently.
		if( alt.clip != null && alt.volume <= 0 && alt.isPlaying )
		{
			alt.Stop();
		}

		// Crossfade ratio: with FadeTime 2, one second after fadeStart both channels are at 0.5;
		// from two seconds on they stay at 1 and 0.
		var volume = Mathf.Clamp01( ( Time.realtimeSinceStartup - fadeStart ) / FadeTime );
		MainChannel.volume = volume;
		alt.volume = 1f - volume;

		if( listener == null )
		{
			// The listener is looked up under the main camera until one is found, then cached.
			listener = Camera.main.GetComponentInChildren<AudioListener>();
		}

		if( listener != null )
		{
			transform.position = listener.transform.position;
			transform.rotation = listener.transform.rotation;
		}
	}
}
