/*
 * Reacts only to the first player entry: wasFired then stays true, and every later entry by any
 * character returns at once.
 */
using UnityEngine;

public class Volume_ModifyVolumeTimer : Volume_Base
{
    [SerializeField] float setTimerSecondsLeft = 120f;
    [SerializeField] bool setsOnlyIfTimerIsLower = true;

    bool wasFired;

    protected override void OnCharacterEnter(CharacterHandler character) {
        if (wasFired) {
            return;
        }

        if (!character.getIsPlayer) {
            return;
        }

        wasFired = true;
    }
}
