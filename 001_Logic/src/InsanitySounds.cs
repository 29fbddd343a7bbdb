/*
 * Drives one survivor's sanity audio: two looping layers whose volumes follow sanity progress, a
 * randomly placed positional hit, and one-shot scare and jumpscare clips on the object's own
 * AudioSource. Start builds the child sources and subscribes to the controller's scare event and,
 * for the local player only, the camera's jumpscare event. Update then recomputes the loop volumes
 * every frame and fires hits on a timer.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class InsanitySounds : MonoBehaviour
{
	public AudioClip MonsterScare;
	public AudioClip JumpScare;
	public AudioClip InsanityLoop;
	public AudioClip InsanityStrongLoop;
	public AudioClip[] InsanityHits;

	private AudioSource insanityLoopAudio;
	private AudioSource insanityStrongLoopAudio;
	private AudioSource insanityHitAudio;
	private AudioSource audio;

	private float lastAudioTime;
	private float nextInsaneHit;
	private SurvivorController controller;

	/// <summary>
	/// Creates a child object at the local origin with its own AudioSource on the main source's
	/// mixer group, so audio must already be assigned before any call.
	/// </summary>
	private AudioSource createSource(string name)
	{
		var go = new GameObject(name);
		go.transform.parent = transform;
		go.transform.Reset();
		AudioSource source = go.AddComponent<AudioSource>();
		source.outputAudioMixerGroup = audio.outputAudioMixerGroup;
		return source;
	}

	private void Start ()
	{
		updateNextHitTime();
		audio = GetComponent<AudioSource>();
		insanityLoopAudio = createSource("InsanityLoop");
	    insanityLoopAudio.clip = InsanityLoop;
		insanityLoopAudio.volume = 0f;
		JukeboxScript.ApplyAudioSettings(insanityLoopAudio);
	    insanityStrongLoopAudio = createSource("InsanityStrongLoop");
	    insanityStrongLoopAudio.clip = InsanityStrongLoop;
		insanityStrongLoopAudio.volume = 0f;
		JukeboxScript.ApplyAudioSettings(insanityStrongLoopAudio);
		insanityHitAudio = createSource("InsanityHit");
		insanityHitAudio.rolloffMode = AudioRolloffMode.Logarithmic;
		insanityHitAudio.spatialBlend = 1f;
		insanityHitAudio.maxDistance = 10f;
		insanityHitAudio.minDistance = 9f;

		// Searches from the parent object upward for the SurvivorController, so this object needs
		// a parent.
		controller = NGUITools.FindInParents<SurvivorController>(transform.parent.gameObject);
		controller.Data.OnScare += Data_OnScare;

		if (controller.IsLocal)
		{
			var localCamera = (controller.Movement as LocalEntityMovement).Camera;
			var cameraEffects = localCamera.GetComponent<PlayerCameraEffects>();
			cameraEffects.OnJumpscare += OnJumpscare;
		}
	}

	private void OnJumpscare()
	{
		audio.panStereo = 0f;
		audio.clip = JumpScare;
		audio.pitch = 1f + Random.Range(-0.1f, 0.1f);
		audio.Play();
	}

	private void Data_OnScare(bool shout)
	{
		audio.panStereo = 0f;
		audio.clip = MonsterScare;
		audio.pitch = 1f + Random.Range(-0.1f, 0.1f);
		audio.Play();
	}

	private void playInsanityHit()
	{
		insanityHitAudio.Stop();

		float angle = Random.value * Mathf.PI * 2f;
		// Puts the hit on a circle of radius 9 * 0.8 = 7.2 around this object, inside the 9-unit
		// min distance, so it plays unattenuated but still pans by direction.
		insanityHitAudio.transform.localPosition = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * insanityHitAudio.minDistance * 0.8f;
		insanityHitAudio.clip = InsanityHits.PickOne();
		insanityHitAudio.pitch = 1f + Random.Range(-0.1f, 0.1f);
		insanityHitAudio.Play();

		lastAudioTime = Time.time;
		updateNextHitTime();
	}

	private void updateNextHitTime()
	{
		// The int overload returns 30 to 59 seconds, counted from lastAudioTime.
		nextInsaneHit = Random.Range(30,60);
	}
	
	private void Update ()
	{
		// Normalises the current max sanity against the initial max, with 250 as the floor:
		// initial 1000 and current max 700 give 450 / 750 = 0.6, below 0.8, so hits begin.
		float sanity = (controller.Data.Sanity.MaxValue - 250f) / (controller.Data.InitialMaxSanity - 250f);

		if (sanity < 0.8f && Time.time - lastAudioTime > nextInsaneHit)
		{
			playInsanityHit();
		}

		insanityLoopAudio.volume = 1f - controller.Data.Sanity.Progress;
		// The strong layer fades in only over the upper half of the base loop: base 0.75 gives
		// (0.25) * 2 = 0.5, and base 0.5 or less gives 0.
		insanityStrongLoopAudio.volume = Mathf.Clamp01((insanityLoopAudio.volume - 0.5f) * 2f);

		AudioLoopHelper.CheckLoopConditions(insanityLoopAudio, insanityLoopAudio.volume > 0f);
		AudioLoopHelper.CheckLoopConditions(insanityStrongLoopAudio, insanityStrongLoopAudio.volume > 0f);
	}
}
