/*
 * Wraps common sound data so a sound can be played through EffectHandler at the camera, a
 * transform or a given point. Each play method returns silently when there is no main camera or no
 * EffectHandler instance.
 */
using UnityEngine;

[ CreateAssetMenu( menuName = "Data/Profile/Sound Effect") ]
public class Profile_SoundEffect : ScriptableObject
{
    #region Accessors
    [ SerializeField ] EffectHandler.CommonSoundData commonSoundData;
    public EffectHandler.CommonSoundData getCommonSoundData => commonSoundData;
    #endregion

    #region Play Functions
    public void Play()
    {
        if ( Camera.main == null || Camera.main.transform == null || EffectHandler.instance == null )
        {
            return;
        }

        // Uses only the camera's x and y, so z is 0; e.g. a camera at (3, 4, -10) plays the sound
        // at (3, 4, 0).
        Vector3 position = new Vector3( Camera.main.transform.position.x, Camera.main.transform.position.y);
        EffectHandler.instance.PlayCommonSoundEffectAtPoint( position, commonSoundData, null, 0f, true );
    }

    public void PlayAtOrigin(Transform t)
    {
        if (Camera.main == null || Camera.main.transform == null || EffectHandler.instance == null)
        {
            return;
        }

        EffectHandler.instance.PlayCommonSoundEffectAtPoint(t.transform.position, commonSoundData, null, 0f, true);
    }

    public void PlayAtPoint(Vector3 point)
    {
        if (Camera.main == null || Camera.main.transform == null || EffectHandler.instance == null)
        {
            return;
        }
        EffectHandler.instance.PlayCommonSoundEffectAtPoint(point, commonSoundData, null, 0f, true);
    }

    #endregion
}
