/*
 * Holds per-level audio settings, prefab, navigation data and sounds, loaded by LevelDefinition
 * through the level Id. SoundAmbience loads a classic ambience from Resources when classic music
 * is enabled, and updatePathfinding loads Navigation into the active A* graph.
 */
using UnityEngine;
using System;

[CreateAssetMenu(menuName = "Definitions/Level Resources")]
public class LevelResources : ScriptableObject {
	[Range(0, 1)]
	public float SoundEcho = 1f;
	[Range(0, 1)]
	public float SoundReverb = 1f;
    public TextAsset Navigation;
	public LevelScript Prefab;
    [SerializeField]
	private GameObject soundAmbience;
    public InsanitySounds InsanitySfx;
    public GameObject Skybox;
    public GoalVoiceDefinition TapeVoices;

    public GameObject SoundAmbience {
        get {
            if(Config.GameConfig.ClassicMusicEnabled) {
                    return Resources.Load<GameObject>("FX/AmbienceClassic");
            }
            return soundAmbience;
        }
    }

    public void updatePathfinding() {
        AstarPath.active.astarData.cacheStartup = false;
        // The cache file must be assigned before LoadFromCache, which reads it.
        AstarPath.active.astarData.file_cachedStartup = Navigation;
        AstarPath.active.astarData.LoadFromCache();
    }
}
