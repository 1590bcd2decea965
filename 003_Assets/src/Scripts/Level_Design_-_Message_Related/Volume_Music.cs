/*
 * Starts a music track when the player enters and stops it once the player has left every volume
 * that uses the same loop clip. The count per loop clip is static, so all instances share it, and
 * volumes with the same clip do not restart the track.
 */
using System.Collections.Generic;
using UnityEngine;

public class Volume_Music : Volume_Base
{
    [SerializeField] private MusicHandler.MusicData musicData = new MusicHandler.MusicData();
    static Dictionary<AudioClip, int> relevanceCount = new Dictionary<AudioClip, int>();

    /// <summary>
    /// Empties the shared counts; any clip still counted here would otherwise skip PlayMusic on its
    /// next entry.
    /// </summary>
    public static void ClearRelevanceCount() {
        relevanceCount.Clear();
    }

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        // if it's already marked, we don't need to play again.
        if (relevanceCount.ContainsKey(musicData.loop)) {
            relevanceCount[musicData.loop] += 1;
            return;
        }

        relevanceCount.Add(musicData.loop, 1);
        MusicHandler.instance.PlayMusic(musicData, true);
    }

    protected override void OnCharacterExit(CharacterHandler character) {
        if (!character.getIsPlayer) {
            return;
        }

        // Non-looping tracks never decrement, so their clip stays counted until
        // ClearRelevanceCount.
        if (!musicData.isLooping) {
            return;
        }

        // E.g. enter A (1, plays), enter B with the same clip (2), exit A (1), exit B (0, stops,
        // removed).
        if (relevanceCount.ContainsKey(musicData.loop)) {
            relevanceCount[musicData.loop] -= 1;
            if (relevanceCount[musicData.loop] == 0) {
                MusicHandler.instance.StopMusic(false, true);
                relevanceCount.Remove(musicData.loop);
            }
        }
    }
}
