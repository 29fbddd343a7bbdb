/*
 * When classic music is enabled in the config, swaps the music of each menu camera position for
 * its configured replacement during Awake.
 */
using System;
using UnityEngine;

public class MenuMusicReplacer : MonoBehaviour
{
    public MusicReplacement[] ClassicReplacements;

    [Serializable]
    public struct MusicReplacement
    {
        public AudioClip Original;

        public AudioClip Replacement;
    }

	private void Awake()
    {
        if (!Config.GameConfig.ClassicMusicEnabled)
        {
            return;
        }

        var cameraPositions = GetComponent<MenuCameraPositions>();
        foreach (var cameraPosition in cameraPositions.Positions)
        {
            foreach (var replacement in ClassicReplacements)
            {
                // Replacements are tested in order against the already updated clip, so entries
                // A→B then B→C turn A into C.
                if (cameraPosition.Music == replacement.Original)
                {
                    cameraPosition.Music = replacement.Replacement;
                }
            }
        }
    }
}
