/*
 * Base Unity component for level goals that stores the goal's index, group and sub-index, keeps a
 * one-way cleared flag, and for tape, book and combination-lock goals attaches a 3D voice clip
 * that plays when the goal is first cleared. The nested voice list copies the level's tape and
 * book clips, shuffles each list with a generator seeded from the given value, and hands clips out
 * in a repeating cycle. Init must run before clearing for a voice to exist.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public abstract class GoalInstance : MonoBehaviour
{
    public abstract LandmarkGoalSpawns GoalType { get; }

    public byte GoalIndex => goalIndex;

    public byte SubIndex => subIndex;

    public byte GoalGroup => goalGroup;

    public bool IsCleared => isCleared;
    public virtual bool IsInteractable => false;
    public virtual  bool IsValidBotGoal => false;
    
    private byte goalIndex;
    private byte subIndex;
    private byte goalGroup;
    private bool isCleared;

    private AudioSource goalVoice;

    /// <summary>
    /// Derived classes call this to set up the goal; only the three goal types listed below get a
    /// voice source, so others stay silent when cleared.
    /// </summary>
    protected void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList, byte subIndex = 0)
    {
        this.goalIndex = goalIndex;
        this.goalGroup = goalGroup;
        this.subIndex = subIndex;
        
        switch (GoalType)
        {
            case LandmarkGoalSpawns.Tape:
            case LandmarkGoalSpawns.Books:
            // The combination lock takes createVoiceAudio's else branch, so it draws from the book
            // clips, not the tape clips.
            case LandmarkGoalSpawns.CombinationLock_Lock:
                createVoiceAudio(voiceList);
                break;
        }
    }

    protected void SetCleared()
    {
        // This guard keeps clearing one-way, so a later call, such as Disable after an earlier
        // clear, does not replay the voice.
        if (isCleared)
            return;

        isCleared = true;

        if (goalVoice != null)
        {
            goalVoice.Play();
        }
    }
    
    public virtual void Disable()
    {
        SetCleared();
            
        gameObject.SetActive(false);
    }
    
    
    private void createVoiceAudio(GoalVoiceList voiceList)
    {
        AudioClip voice = null;
        if (GoalType == LandmarkGoalSpawns.Tape)
        {
            voice = voiceList.NextTape();
        }
        else
        {
            voice = voiceList.NextBook();
        }

        // A missing or empty clip list returns null here, which leaves goalVoice null so
        // SetCleared skips playback.
        if (voice == null)
            return;

        GameObject voiceGO = new GameObject("TapeRecording");
        voiceGO.transform.parent = this.transform;
        voiceGO.transform.Reset();

        goalVoice = voiceGO.AddComponent<AudioSource>();
        
        goalVoice.clip = voice;
        goalVoice.dopplerLevel = 0f;
        goalVoice.maxDistance = 300f;
        // With linear rolloff, volume is full within 290 units and falls to zero at 300.
        goalVoice.minDistance = 290f;
        goalVoice.outputAudioMixerGroup = JukeboxScript.GetMixerGroup("Impacts");
        goalVoice.rolloffMode = AudioRolloffMode.Linear;
        goalVoice.spatialBlend = 1f;
        goalVoice.spread = 90f;
        goalVoice.volume = 1f;
    }
    
    public class GoalVoiceList
    {
        private List<AudioClip> tapeVoices;
        private List<AudioClip> bookVoices;
        
        private int tapeIndex;
        private int bookIndex;
        
        public GoalVoiceList(long audioRandSeed)
        {
            LevelResources res = StageScript.Instance.CurrentLevelResources;
            GoalVoiceDefinition gvDef = res.TapeVoices;
            // Without a definition both lists stay null, and NextTape and NextBook return null.
            if (gvDef == null)
                return;
            
            tapeVoices = new List<AudioClip>(gvDef.TapeVoices);
            bookVoices = new List<AudioClip>(gvDef.BookVoices);
                
            FastRandom rand = new FastRandom(audioRandSeed);
            rand.Randomize(13);
            
            rand.Shuffle(tapeVoices);
            rand.Shuffle(bookVoices);
        }

        public AudioClip NextTape()
        {
            if (tapeVoices == null || tapeVoices.Count == 0)
                return null;
            
            AudioClip clip = tapeVoices[tapeIndex];
            // The index wraps around: with 3 clips it goes 0, 1, 2, 0, so clips repeat once all
            // have been handed out.
            tapeIndex = (tapeIndex + 1) % tapeVoices.Count;
            return clip;
        }
        
        public AudioClip NextBook()
        {
            if (bookVoices == null || bookVoices.Count == 0)
                return null;
            
            AudioClip clip = bookVoices[bookIndex];
            bookIndex = (bookIndex + 1) % bookVoices.Count;
            return clip;
        }
    }
}
