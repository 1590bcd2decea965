/*
 * Keeps a four-floor palace elevator (floors 0 to 3) in step with persistent global flags, and
 * drives its levers, floor blockers, chain and head visuals, and two scripted ambushes. Start
 * restores the stored floor and reopens the blockers of floors already unlocked. Wall levers call
 * MoveUpOrder or MoveDownOrder, and summon levers call OpenFloorBlockers followed by SummonOrder.
 * Each order writes the destination into the floor flag before the elevator moves. The elevator's
 * move-start callback disables both levers and its move-end callback re-evaluates them through
 * RefreshControls, while LateUpdate turns the car's per-frame height change into chain speed and
 * head animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gameplay_PalaceElevatorHandler : MonoBehaviour
{
    #region Options

    [Header("Options - Flags")]
    [SerializeField]
    GlobalSyncerFlag elevatorFlag_currentFloor;
    [SerializeField]
    GlobalSyncerFlag floorFlag_basement;
    [SerializeField]
    GlobalSyncerFlag floorFlag_mid;
    [SerializeField]
    GlobalSyncerFlag floorFlag_high;

    [Space(15)]

    [SerializeField]
    Animator[] elevatorBlockers_basement;
    [SerializeField]
    Animator[] elevatorBlockers_mid;
    [SerializeField]
    Animator[] elevatorBlockers_high;

    [Space(15)]

    [SerializeField]
    Gameplay_PalaceElevator_Lever_Control leverUp;
    [SerializeField]
    Gameplay_PalaceElevator_Lever_Control leverDown;

    [Space(15)]

    [SerializeField]
    Prototype_Script_Elevator elevatorHandler;
    [SerializeField]
    ModularElevator elevatorChain_left;
    [SerializeField]
    ModularElevator elevatorChain_right;

    [Space(15)]

    [SerializeField]
    Animator mainHeadAnimator;
    [SerializeField]
    MeshRenderer mainHeadRenderer;

    [Header("Options - Invasion")]
    [Space(20)]
    [SerializeField]
    GlobalSyncerFlag elevatorInvasionGSF;
    /// <summary>
    /// Ambush groups: InitInvasionCharacters hides them at start, and SummonOrder activates one
    /// group at a specific step of elevatorInvasionGSF.
    /// </summary>
    [SerializeField]
    CharacterHandler[] elevatorInvasion_firstTime;
    [SerializeField]
    CharacterHandler[] elevatorInvasion_secondTime;
    [SerializeField]
    GameObject elevatorInvasion_escapeVolume;
    #endregion

    public int currentFloor { get { return elevatorHandler.getCurrentFloor; } }
    public bool getIsMoving { get { return elevatorHandler.getIsMoving; } }

    #region Init
    void Start()
    {
        elevatorHandler.delegate_moveStart += OnElevatorMovementStart;
        elevatorHandler.delegate_moveEnd += OnElevatorMovementEnd;
        elevatorTransform = elevatorHandler.transform;
        lastElevatorY = elevatorHandler.transform.position.y;

        // With no stored floor the car starts at floor 1, the same value a player death writes
        // back.
        if (SyncHandler.HasGlobalFlag(elevatorFlag_currentFloor))
        {
            elevatorHandler.SetFloorInstant(SyncHandler.GetGlobalFlagValue(elevatorFlag_currentFloor));
        }
        else
        {
            elevatorHandler.SetFloorInstant(1);
        }

        // Floors unlocked earlier jump straight to the "Opened" state, while OpenFloorBlockers
        // plays the "Open" transition for a fresh unlock.
        if (SyncHandler.HasGlobalFlag(floorFlag_basement))
        {
            foreach (var x in elevatorBlockers_basement)
            {
                if (x == null)
                    continue;

                x.Play("Opened");
            }
        }

        if (SyncHandler.HasGlobalFlag(floorFlag_mid))
        {
            foreach (var x in elevatorBlockers_mid)
            {
                if (x == null)
                    continue;

                x.Play("Opened");
            }
        }

        if (SyncHandler.HasGlobalFlag(floorFlag_high))
        {
            foreach (var x in elevatorBlockers_high)
            {
                if (x == null)
                    continue;

                x.Play("Opened");
            }
        }

        // Subscribes to the player character directly; OnDestroy removes this handler again if the
        // player still exists.
        Character_CustomModule_PlayerController.playerCharacter.getDelegates.delegate_onDeath += OnPlayerDeath;
        StartCoroutine(InitInvasionCharacters());
    }
    private void OnEnable()
    {
        // On first enable, OnEnable runs before Start, so the 0.2 second wait keeps the levers
        // from being judged before SetFloorInstant has placed the car.
        StartCoroutine(LateRefreshControls());
    }

    IEnumerator LateRefreshControls()
    {
        yield return new WaitForSeconds(.2f);
        RefreshControls();
    }

    private void LateUpdate()
    {
        // Skips paused frames, where dividing by a zero deltaTime would give infinite chain
        // speeds.
        if (Time.deltaTime == 0)
            return;

        // Chain speed is the height change per second, mirrored between the two chains. Example: a
        // 0.05 rise in a 0.02 s frame gives the right chain 2.5 and the left chain -2.5, and the
        // head animator receives Velocity 0.05.
        elevatorYDelta = elevatorTransform.position.y - lastElevatorY;
        elevatorChain_left.movementSpeed = -elevatorYDelta / Time.deltaTime;
        elevatorChain_right.movementSpeed = elevatorYDelta / Time.deltaTime;
        mainHeadAnimator.SetFloat("Velocity", Mathf.Abs(elevatorYDelta));
        lastElevatorY = elevatorTransform.position.y;
        // Emission drifts toward 2 while moving and toward 0 when stopped, at one unit per second,
        // so a full fade takes two seconds.
        if (mainHeadRenderer.material.GetFloat("_EmissionMultiplier") != (isElevatorMoving ? 2 : 0))
        {
            mainHeadRenderer.material.SetFloat("_EmissionMultiplier", Mathf.MoveTowards(mainHeadRenderer.material.GetFloat("_EmissionMultiplier"), isElevatorMoving ? 2 : 0, Time.deltaTime));
        }
    }

    void OnDestroy()
    {
        if (Character_CustomModule_PlayerController.playerCharacter != null)
            Character_CustomModule_PlayerController.playerCharacter.getDelegates.delegate_onDeath -= OnPlayerDeath;
    }
    #endregion

    #region Events
    void OnPlayerDeath(CharacterHandler playerChar)
    {
        // Only the stored floor changes and the car is not moved now; Start places it at floor 1
        // the next time it reads the flag.
        SyncHandler.SetGlobalFlagValue(elevatorFlag_currentFloor, 1);
    }

    void RefreshControls()
    {
        // Each lever opens according to the floor and the unlock flags. Example: at floor 1 with
        // only the basement unlocked, up stays off and down turns on. Floors outside 0 to 3 leave
        // both levers as they are.
        if (currentFloor == 0)
        {
            leverUp.Turn(true);
            leverDown.Turn(false);
        }
        else if (currentFloor == 1)
        {
            leverUp.Turn(SyncHandler.HasGlobalFlag(floorFlag_mid));
            leverDown.Turn(SyncHandler.HasGlobalFlag(floorFlag_basement));
        }
        else if (currentFloor == 2)
        {
            leverUp.Turn(SyncHandler.HasGlobalFlag(floorFlag_high));
            leverDown.Turn(true);
        }
        else if (currentFloor == 3)
        {
            leverUp.Turn(false);
            leverDown.Turn(true);
        }
    }

    public void OpenFloorBlockers(int openFloor)
    {
        // Floor 1 has no blockers. Every other floor opens only once, because a flag already at 1
        // returns before any animation plays.
        if (openFloor == 1)
            return;

        Animator[] blockers = null;
        if (openFloor == 0)
        {
            if (SyncHandler.GetGlobalFlagValue(floorFlag_basement) == 1)
                return;

            blockers = elevatorBlockers_basement;
            SyncHandler.SetGlobalFlagValue(floorFlag_basement, 1);
        }
        else if (openFloor == 2)
        {
            if (SyncHandler.GetGlobalFlagValue(floorFlag_mid) == 1)
                return;

            blockers = elevatorBlockers_mid;
            SyncHandler.SetGlobalFlagValue(floorFlag_mid, 1);
        }

        if (openFloor == 3)
        {
            if (SyncHandler.GetGlobalFlagValue(floorFlag_high) == 1)
                return;

            blockers = elevatorBlockers_high;
            SyncHandler.SetGlobalFlagValue(floorFlag_high, 1);
            // Unlocking the top floor also unlocks the middle floor if its flag is not set yet,
            // through a recursive call that plays the middle blockers too.
            if (!SyncHandler.HasGlobalFlag(floorFlag_mid))
                OpenFloorBlockers(2);
        }

        foreach (var x in blockers)
        {
            if (x == null)
                continue;

            x.Play("Open");
        }
    }

    public void MoveUpOrder()
    {
        // The destination is written before moving, so if Start runs again mid-trip it places the
        // car at the target floor.
        SyncHandler.SetGlobalFlagValue(elevatorFlag_currentFloor, currentFloor + 1);
        elevatorHandler.MoveNext();
    }
    public void MoveDownOrder()
    {
        SyncHandler.SetGlobalFlagValue(elevatorFlag_currentFloor, currentFloor - 1);
        elevatorHandler.MovePrevious();
    }

    public void SummonOrder(int toFloor)
    {
        // Summoning to the current floor changes nothing: no flag write, no ambush step and no
        // movement.
        if (currentFloor == toFloor)
            return;

        SyncHandler.SetGlobalFlagValue(elevatorFlag_currentFloor, toFloor);

        // Ambush steps: the first summon to floor 2 moves the state from 0 to 1, and the second
        // moves it to 2 and releases the first group. FirstInvasionCharacterDiedEvent then adds
        // one per call, so two calls take 2 to 4. Only from 4 do summons to floor 3 advance it,
        // first to 5 and then to 6, which releases the second group.
        int invasionValue = SyncHandler.GetGlobalFlagValue(elevatorInvasionGSF);
        if (toFloor == 2)
        {
            if (invasionValue == 0)
            {
                SyncHandler.SetGlobalFlagValue(elevatorInvasionGSF, 1);
            }
            else if (invasionValue == 1)
            {
                SyncHandler.SetGlobalFlagValue(elevatorInvasionGSF, 2);
                foreach (var x in elevatorInvasion_firstTime)
                {
                    x.gameObject.SetActive(true);
                    x.FaceTowardsTransform(Character_CustomModule_PlayerController.playerCharacter.transform, false);
                }

                elevatorInvasion_escapeVolume.SetActive(true);
                // Moves the escape volume to the player's current height while keeping its own x
                // and z.
                elevatorInvasion_escapeVolume.transform.position = new Vector3(elevatorInvasion_escapeVolume.transform.position.x, Character_CustomModule_PlayerController.playerCharacter.transform.position.y, elevatorInvasion_escapeVolume.transform.position.z);
            }
        }
        else if (toFloor == 3)
        {
            if (invasionValue == 4)
            {
                SyncHandler.SetGlobalFlagValue(elevatorInvasionGSF, 5);
            }
            else if (invasionValue == 5)
            {
                SyncHandler.SetGlobalFlagValue(elevatorInvasionGSF, 6);
                foreach (var x in elevatorInvasion_secondTime)
                {
                    x.gameObject.SetActive(true);
                    x.FaceTowardsTransform(Character_CustomModule_PlayerController.playerCharacter.transform, false);
                }

                elevatorInvasion_escapeVolume.SetActive(true);
                elevatorInvasion_escapeVolume.transform.position = new Vector3(elevatorInvasion_escapeVolume.transform.position.x, Character_CustomModule_PlayerController.playerCharacter.transform.position.y, elevatorInvasion_escapeVolume.transform.position.z);
            }
        }


        // Movement starts after the ambush setup, so an activated group is already in place when
        // the ride begins.
        elevatorHandler.StartMoveToFloor(toFloor, true);
    }

    public void FirstInvasionCharacterDiedEvent()
    {
        // Adds one to the ambush state on each call, with no upper limit.
        SyncHandler.SetGlobalFlagValue(elevatorInvasionGSF, SyncHandler.GetGlobalFlagValue(elevatorInvasionGSF) + 1);
    }

    public void OnElevatorInvasionEscaped()
    {
        // Only characters still active get a distance watcher, and each watcher hides its own
        // character independently.
        foreach (var x in elevatorInvasion_firstTime)
        {
            if (x.gameObject.activeSelf)
                StartCoroutine(DisableInvasionCharacterOnDistance(x));
        }
        foreach (var x in elevatorInvasion_secondTime)
        {
            if (x.gameObject.activeSelf)
                StartCoroutine(DisableInvasionCharacterOnDistance(x));
        }
    }

    /// <summary>
    /// Hides an ambusher once it is more than 20 units from the player. If the ambusher dies first,
    /// the coroutine ends and leaves it active. The player transform is read only once, at the
    /// start.
    /// </summary>
    IEnumerator DisableInvasionCharacterOnDistance(CharacterHandler target)
    {
        var player = Character_CustomModule_PlayerController.playerCharacter.transform;
        while (Vector3.Distance(target.transform.position, player.position) <= 20)
        {
            if (!target.getIsAlive)
                yield break;

            yield return null;
        }

        target.gameObject.SetActive(false);
    }

    #endregion

    #region Misc
    Transform elevatorTransform;
    float lastElevatorY;
    float elevatorYDelta;

    bool isElevatorMoving;

    /// <summary>
    /// Both levers stay off for the whole trip, and the end callback picks them again from the new
    /// floor.
    /// </summary>
    void OnElevatorMovementStart()
    {
        leverUp.Turn(false);
        leverDown.Turn(false);
        isElevatorMoving = true;
    }

    void OnElevatorMovementEnd()
    {
        RefreshControls();
        isElevatorMoving = false;
    }

    /// <summary>
    /// Disables the escape volume at once, then waits frame by frame until every ambusher reports
    /// didInit before hiding both groups, so none is deactivated before its own initialisation
    /// finishes.
    /// </summary>
    IEnumerator InitInvasionCharacters()
    {
        elevatorInvasion_escapeVolume.SetActive(false);
        foreach (var x in elevatorInvasion_firstTime)
        {
            while (!x.didInit)
                yield return null;
        }
        foreach (var x in elevatorInvasion_secondTime)
        {
            while (!x.didInit)
                yield return null;
        }

        foreach (var x in elevatorInvasion_firstTime)
            x.gameObject.SetActive(false);
        foreach (var x in elevatorInvasion_secondTime)
            x.gameObject.SetActive(false);
    }
    #endregion
}
