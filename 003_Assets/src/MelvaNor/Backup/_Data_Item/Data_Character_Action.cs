/*
 * Character action asset describing how one move plays out. It covers damage and stagger
 * multipliers, animation state and playback timing, stamina costs, freeze and movement locks,
 * long-press alternatives, air and landing rules, warnings and weapon hit freeze. Consumables and
 * weapon action entries reference it. Every field is read-only through get-prefixed properties.
 * OnValidate keeps the blend speed non-negative when the asset is edited.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Action")]
public class Data_Character_Action : ScriptableObject {

    [SerializeField][Tooltip("This multiplies animation hit event damage.")]
    private float powerMultiplier = 1;
    [SerializeField] [Tooltip("This multiplies animation hit event stagger.")]
    private float staggerMultiplier = 1;

    [Space(20)]
    [SerializeField]
    string animationStateName = "";
    [SerializeField]
    float animationBlendSpeed = .1f;
    [SerializeField][Tooltip("Random speed for the action's animation playback.")]
    Vector2 playbackSpeedMultiplier = Vector2.one ;
    [SerializeField][Tooltip("The minimum value stands for how long the character will be uncontrolable based on percentage of it's animation or solid action length." +
        "\nThe maximum value is different for the player and the AI. For the player it sets how much time he has for the next followup moveset attack." +
        "\nFor the AI it gives a random commitment time.")]
    Vector2 actionLengthWindow = new Vector2(.95f, 1);
    [SerializeField] [Tooltip("Solid, uncut action length. Mostly used for combo attacks where the animation's length is not determined by the first state." +
        "\nOverrides percentage length if not set to -1.")]
    float solidActionLength = -1;
    [SerializeField]
    [Tooltip("The amount of Stamina the character needs to cast this action.")]
    float staminaCost;
    [SerializeField]
    [Tooltip("Additional time to wait for stamina regeneration.")]
    float staminaRegenDelay;
    [SerializeField][Tooltip("If checked, freezed characters will be unfreezed when executing this action. " +
        "\nUse this for immidiate execution like post-parry action.")]
    bool resetsFreeze;
    [SerializeField]
    [Tooltip("If checked, characters can not be hit-frozed while executing this action. Use this for sync-critical events like the Whisperer's dance combo.")]
    private bool freezeImmune;

    [SerializeField]
    [Tooltip("*PLAYER EXCLUSIVE* If checked, the player can interrupt this action by dashing out of it or doing other stuff.")]
    float longPressFireDelay = .4f;
    [Space(20)]
    [SerializeField][Tooltip("Block character movement until the end of the animation?")]
    bool blocksMovementUntilActionEnd;
    [SerializeField][Min(0)][Tooltip("Block movement for how long after the action is over?")]
    float blockMovementDuration;

    [SerializeField]
    [Tooltip("*PLAYER EXCLUSIVE* If checked, the player can interrupt this action by dashing out of it or doing other stuff.")]
    bool interruptableAction = true;

    [Space]
    [SerializeField]
    [Tooltip("*PLAYER EXCLUSIVE* Alternative action executed if the player holds the main/second action buttons.")]
    bool hasLongPressLead;
    [SerializeField] [Tooltip("*PLAYER EXCLUSIVE* Alternative action executed if the player holds the main/second action buttons.")]
    Data_Item_Equipable_Weapon.ActionData longPressLead;

    [SerializeField][Tooltip("*PLAYER EXCLUSIVE* If checked, the player could not execute any more actions until he lands.\n" +
        "Use this to lock the player in a certain action-sequence until he lands.")]
    private bool blocksAirActions = false;
    [SerializeField][Tooltip("This action will be automatically cancelled if the standing status of the character changes mid-execution." +
        "\nExample: This action will be cancelled if the character that casts it while in air and lands shortly after.")]
    bool cancelsOnLand = true;
    [SerializeField][Tooltip("If checked, this action will be flagged as offensive " +
        "and get banned from social medias. Now seriously, nearby AI condition named " +
        "IncomingAttack will be flagged as true while this action is executed.")]
    bool offensiveAction = true;
    [SerializeField]
    [Tooltip("If checked, the character will play a warning signal when executing this action. This is commonly used for un-parryable attacks.")]
    bool playWarning;
    [SerializeField]
    [Tooltip("How fast will the waning rim flash will play?")]
    private float warningSpeed = 1;
    [SerializeField][Tooltip("How long to wait before playing the warning after executing this action?")]
    float warningDelayTime;

    [SerializeField]
    [Tooltip("*PLAYER EXCLUSIVE* If checked, the player's weapon will be hidden for the duration of the action.")]
    bool hideWeapon;

    [SerializeField]
    [Tooltip("For how long will an attacking character get frozen when hitting with a weapon using this action?" +
        "\nNote that these values are multiplied by 40% because of an hotfix.")]
    WeaponHitFreeze weaponHitFreeze = WeaponHitFreeze.Medium_60ms;

    [Space(20)]
    [SerializeField][Tooltip("This plays a state under the weapon's animator.")]
    string weaponPlayState;


    /// <summary>
    /// All settings are exposed without setters, so code that uses this asset cannot change them
    /// through this class.
    /// </summary>
    public float getStaminaCost { get { return staminaCost; } }
    public float getStaminaRegenDelay { get { return staminaRegenDelay; } }
    public float getPowerMultiplier { get { return powerMultiplier; } }
    public float getStaggerMultiplier { get { return staggerMultiplier; } }
    public string getAnimationStateName { get { return animationStateName; } }
    public float getAnimationBlendSpeed { get { return animationBlendSpeed; } }
    public Vector2 getPlaybackSpeedMultiplier { get { return playbackSpeedMultiplier; } }
    public Vector2 getActionLengthWindow { get { return actionLengthWindow; } }
    public float getSolidActionLength { get { return solidActionLength; } }
    public bool getResetsFreeze { get { return resetsFreeze; } }
    public bool getFreezeImmune { get { return freezeImmune; } }
    public bool getBlocksMovementUntilActionEnd { get { return blocksMovementUntilActionEnd; } }
    public float getBlockMovementDuration { get { return blockMovementDuration; } }

    public bool getHasLongPressLead { get { return hasLongPressLead; } }
    public float getLongPressFireDelay { get { return longPressFireDelay; } }
    public Data_Item_Equipable_Weapon.ActionData getLongPressLead { get { return longPressLead; } }
    public bool getInterruptableAction { get { return interruptableAction; } }
    public bool getBlocksAirActions { get { return blocksAirActions; } }
    public bool getCancelsOnLand { get { return cancelsOnLand; } }
    public bool getOffensiveAction { get { return offensiveAction; } }
    public bool getPlayWarning { get { return playWarning; } }
    public float getWarningSpeed { get { return warningSpeed; } }
    public float getWarningDelayTime { get { return warningDelayTime; } }

    public bool getHideWeapon { get { return hideWeapon;} }

    public string getWeaponPlayState { get { return weaponPlayState; } }
    public WeaponHitFreeze getWeaponHitFreeze { get { return weaponHitFreeze; } }


    /// <summary>
    /// Runs in the editor when the asset is loaded or changed and raises a negative blend speed to
    /// 0. For example, -0.2 becomes 0 and 0.1 is kept.
    /// </summary>
    private void OnValidate() {
        animationBlendSpeed = Mathf.Max(animationBlendSpeed, 0);
    }

    /// <summary>
    /// Each underlying integer is the millisecond figure in the member name divided by ten, for
    /// example Medium_60ms is 6 and Longest_400ms is 40. The explicit values keep serialized assets
    /// stable if members move.
    /// </summary>
    public enum WeaponHitFreeze {
        None_0ms = 0,
        Short_30ms = 3,
        Medium_60ms = 6,
        Long_90ms = 9,
        Longer_120ms = 12,
        Longer_150ms = 15,
        Longer_200ms = 20,
        Longer_250ms = 25,
        Longest_400ms = 40
    }
}
