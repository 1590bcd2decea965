using UnityEngine;

public class GUI_StatusFlashesHandler : MonoBehaviour
{
  [Space]
  [SerializeField] private Animator screenFlash_damageTaken;
  [SerializeField] private float hpThreshold = 0.6f;
  [SerializeField] private float weakFlashThreshold = 0.1f;
  [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters weakCameraShake = new EZCameraShake.CameraShaker.ShakeParameters(strength: 1f, roughness: 2f, fadeInTime: 0f, fadeOutTime: 0f);
  [Space]
  [SerializeField] private float strongFlashThreshold = 0.25f;
  [SerializeField] private EZCameraShake.CameraShaker.ShakeParameters strongCameraShake = new EZCameraShake.CameraShaker.ShakeParameters(strength: 1f, roughness: 2f, fadeInTime: 0f, fadeOutTime: 0f);

  private CharacterHandler playerCharacter;
  private Data_Character playerData;
  private enum FlashStrength { Weak, Strong }

  private void Start()
  {
    playerCharacter = Character_CustomModule_PlayerController.playerCharacter;
    playerData = playerCharacter.getCharacterData;

    playerCharacter.getDelegates.delegate_combat_onDamageTaken += PlayerTakesDamage;
  }
  private void OnDestroy() => playerCharacter.getDelegates.delegate_combat_onDamageTaken -= PlayerTakesDamage;

  private void PlayerTakesDamage(float damageAmount)
  {
    // stop if we are not under the hp threshold
    if ((playerData.currentHitPoints / playerData.maximumHitPoints) > hpThreshold) return;

    // calculate percentage of damage taken compared to player's max hp
    var damagePercentage = damageAmount / playerData.maximumHitPoints;

    // don't play anything if the damage taken is not above the weak flash threshold
    if (damagePercentage <= weakFlashThreshold) return;

    // play flash based on damage taken
    PlayFlash_DamageTaken(damagePercentage < strongFlashThreshold ? FlashStrength.Weak : FlashStrength.Strong);
  }

  private void PlayFlash_DamageTaken(FlashStrength flashStrength)
  {
    // play flash strength animation
    screenFlash_damageTaken.Play(stateName: $"{flashStrength}", layer: 0, normalizedTime: 0f);

    EZCameraShake.CameraShaker.ShakeParameters cameraParameters = null;

    // play weak flash camera shake
    if (flashStrength == FlashStrength.Weak) cameraParameters = weakCameraShake;

    // play strong flash camera shake
    if (flashStrength == FlashStrength.Strong) cameraParameters = strongCameraShake;

    // play camera shake
    if (cameraParameters != null)
    {
      EZCameraShake.CameraShaker.Instance.ShakeOnce(
        p: cameraParameters,
        _worldCenter: playerCharacter.transform.position,
        isLocalPreset: false,
        preset: GlobalParameters.CameraShakeParameters.ShakePreset.None
      );
    }
  }
}
