/*
 * Base for trigger volumes that turns collider enter and exit events into the
 * OnCharacterEnter/Exit and OnNonCharacterEnter/Exit hooks of subclasses. A volume whose
 * GetVolumeType returns an empty string fires these hooks for every collider directly. A typed
 * volume reacts only to the player's collider and registers in a static table shared by all
 * instances, where only the highest-priority volume of each type is entered at a time. Each
 * instance keeps its overlapping colliders in two parallel lists, and LateUpdate rechecks them so
 * that character colliders which left without a trigger exit still get exited.
 */
using System.Collections.Generic;

using UnityEngine;





[System.Serializable] public class EmptyStuct { }
[RequireComponent(typeof(Collider))]

public abstract class Volume_Base : MonoBehaviour
{

    /// <summary>
    /// Only typed volumes read this. Among the registered volumes of one type, the largest value
    /// wins, and because highestPriority starts at -1, a priority of 0 can still be chosen.
    /// </summary>
    [Tooltip("Use this for volumes that are based on prioriting."), Range(0, 5), SerializeField] private int volumePriority;
    /// <summary>
    /// When set, OnTriggerExit is ignored while the bounds still overlap, and exiting
    /// Character-tagged colliders is left to the periodic recheck in Clean.
    /// </summary>
    [Tooltip("Uncheck this if the player would'nt sometimes leave the volume properly."), SerializeField] private bool doAdditionalIntersectionCheck = true;



    /// <summary>
    /// Registration entry for one volume type: every volume of that type currently holding the
    /// player, and which of them was last entered.
    /// </summary>
    private class PriorityData
    {
        public struct ActiveVolumes
        {
            public int priority;
            public Volume_Base targetVolume;
            public ActiveVolumes(int priority, Volume_Base targetVolume)
            {
                this.priority = priority;
                this.targetVolume = targetVolume;
            }
        }


        public Volume_Base currentlyActiveVolume;
        public List<ActiveVolumes> activeVolumes = new List<ActiveVolumes>();
    }


    /// <summary>
    /// Kept parallel to enteredCollidersIDs: entries are added and removed together and never
    /// duplicated, so an index in one list matches the other, which the RemoveAt calls in Clean
    /// depend on.
    /// </summary>
    protected List<Collider> enteredColliders = new List<Collider>();
    protected List<int> enteredCollidersIDs = new List<int>();
    [Space(10f), SerializeField] private EmptyStuct _;


    private static LayerMask characterLayerMask = 0;
    /// <summary>
    /// Shared by all volume instances and keyed by GetVolumeType. An entry exists only while its
    /// list is non-empty, and HasActiveVolumeOfType relies on that.
    /// </summary>
    private static Dictionary<string, PriorityData> priorityDictionary = new Dictionary<string, PriorityData>();
    private float nextCleanTime;
    private Collider lastInteractedCollider;

    protected Collider volumeCollider;





    /// <summary>
    /// An empty string marks a volume that fires its hooks for every collider without priority. Any
    /// other value places the volume in the shared priority table under that key.
    /// </summary>
    public virtual string GetVolumeType()
    {
        return "";
    }

    protected virtual void OnCharacterEnter(CharacterHandler character) { }

    protected virtual void OnCharacterExit(CharacterHandler character) { }

    protected virtual void OnNonCharacterEnter(Collider enteringCollider) { }

    protected virtual void OnNonCharacterExit(Collider enteringCollider) { }

    public static bool HasActiveVolumeOfType(string volumeType)
    {
        return priorityDictionary.ContainsKey(volumeType);
    }






    protected virtual void Awake()
    {
        if (characterLayerMask == 0)
            characterLayerMask = GlobalParameters.instance.getCharacterLayerMask;

        gameObject.layer = LayerMask.NameToLayer("Volume");
        volumeCollider = GetComponent<Collider>();
    }

    protected virtual void LateUpdate()
    {
        Clean();
    }

    protected virtual void OnDisable()
    {
        // Each tracked collider is exited in turn by pointing lastInteractedCollider at it.
        // ExitVolume does not change the lists, so the foreach is not disturbed.
        if (enteredColliders.Count > 0 && lastInteractedCollider != null)
        {
            foreach (Collider col in enteredColliders)
            {
                this.lastInteractedCollider = col;
                ExitVolume();
            }
        }

        enteredColliders.Clear();
        enteredCollidersIDs.Clear();

        // Unregistering here can hand the player to another volume of the same type through
        // UpdateActiveVolumesByPriority.
        if (isVolumePriorityRegistered)
            RemoveVolumePriority();
    }

    /// <summary>
    /// Runs at most once every 0.5 s. Non-character colliders are skipped. A destroyed collider
    /// (null by Unity's comparison) is dropped from both lists without hooks, while an inactive or
    /// no-longer-overlapping character collider goes through TriggerExit. Both paths shrink the
    /// list, so i-- keeps the next entry from being skipped.
    /// </summary>
    void Clean()
    {
        if (Time.time < nextCleanTime)
            return;

        nextCleanTime = Time.time + 0.5f;

        for (int i = 0; i < enteredColliders.Count; i++)
        {
            if (enteredColliders[i] != null && !enteredColliders[i].CompareTag("Character"))
                continue;

            if (enteredColliders[i] != null)
            {
                if (enteredColliders[i].gameObject.activeSelf)
                {
                    if (volumeCollider.bounds.Intersects(enteredColliders[i].bounds))
                        continue;
                }
            }

            if (enteredColliders[i] != null)
                TriggerExit(enteredColliders[i]);
            else
            {
                enteredColliders.RemoveAt(i);
                enteredCollidersIDs.RemoveAt(i);
            }
            i--;
        }
    }





    void AddVolumePriority()
    {
        if (isVolumePriorityRegistered)
            return;

        if (!priorityDictionary.ContainsKey(GetVolumeType()))
            priorityDictionary.Add(GetVolumeType(), new PriorityData());

        priorityDictionary[GetVolumeType()].activeVolumes.Add(new PriorityData.ActiveVolumes(volumePriority, this));
        UpdateActiveVolumesByPriority();
    }

    void RemoveVolumePriority()
    {
        if (!isVolumePriorityRegistered)
            return;

        foreach (var activeVolume in priorityDictionary[GetVolumeType()].activeVolumes)
        {
            if (activeVolume.targetVolume == this)
            {
                // For the type's last volume, the entry is deleted below, so
                // UpdateActiveVolumesByPriority would find no old volume to exit. The exit is
                // therefore fired here first.
                if (priorityDictionary[GetVolumeType()].activeVolumes.Count == 1)
                    priorityDictionary[GetVolumeType()].currentlyActiveVolume.ExitVolume(true);

                priorityDictionary[GetVolumeType()].activeVolumes.Remove(activeVolume);
                // Leaving the loop right after Remove means the list is not enumerated again after
                // it has changed.
                break;
            }
        }

        if (priorityDictionary[GetVolumeType()].activeVolumes.Count == 0)
            priorityDictionary.Remove(GetVolumeType());

        UpdateActiveVolumesByPriority();
    }





    bool isVolumePriorityRegistered
    {
        get
        {
            if (!priorityDictionary.ContainsKey(GetVolumeType()))
                return false;

            foreach (var item in priorityDictionary[GetVolumeType()].activeVolumes)
            {
                if (item.targetVolume == this)
                    return true;
            }

            return false;
        }
    }



    /// <summary>
    /// Picks the registered volume with the largest priority and keeps the earliest one on ties
    /// because the comparison is strict: with A(2), B(4), C(4) registered in that order, B wins.
    /// Only when the winner changes is the old volume exited and the new one entered with the
    /// player's collider.
    /// </summary>
    void UpdateActiveVolumesByPriority()
    {
        Volume_Base newActiveVolume = null;
        Volume_Base oldActiveVolume = null;
        int highestPriority = -1;

        if (priorityDictionary.ContainsKey(GetVolumeType()))
        {
            oldActiveVolume = priorityDictionary[GetVolumeType()].currentlyActiveVolume;

            foreach (var activeVolume in priorityDictionary[GetVolumeType()].activeVolumes)
            {
                if (activeVolume.priority > highestPriority)
                {
                    highestPriority = activeVolume.priority;
                    newActiveVolume = activeVolume.targetVolume;
                }
            }
        }

        if (oldActiveVolume != newActiveVolume)
        {
            if (oldActiveVolume != null)
                oldActiveVolume.ExitVolume(true);

            if (newActiveVolume != null && Character_CustomModule_PlayerController.instance != null)
            {
                newActiveVolume.lastInteractedCollider = Character_CustomModule_PlayerController.playerCharacter.getCharacterCollider;
                newActiveVolume.EnterVolume(true);
            }
        }

        if (priorityDictionary.ContainsKey(GetVolumeType()))
            priorityDictionary[GetVolumeType()].currentlyActiveVolume = newActiveVolume;
    }





    void OnTriggerEnter(Collider col)
    {
        if (enteredCollidersIDs.Contains(col.GetInstanceID()))
            return;

        enteredColliders.Add(col);
        enteredCollidersIDs.Add(col.GetInstanceID());
        this.lastInteractedCollider = col;

        if (GetVolumeType() == "")
        {
            EnterVolume();
            return;
        }

        // A typed volume registers only for the player controller's own transform. Other colliders
        // stay tracked but fire no hooks.
        if (col.transform == Character_CustomModule_PlayerController.instance.transform)
        {
            AddVolumePriority();
        }
    }





    void OnTriggerExit(Collider col)
    {
        if (!enteredCollidersIDs.Contains(col.GetInstanceID()))
            return;

        if (doAdditionalIntersectionCheck)
        {
            if (volumeCollider.bounds.Intersects(col.bounds))
                return;
        }

        TriggerExit(col);
    }

    /// <summary>
    /// Shared by OnTriggerExit and Clean. It untracks col, then either fires the exit hook or, for
    /// a typed volume, unregisters when col is the player.
    /// </summary>
    void TriggerExit(Collider col)
    {
        enteredColliders.Remove(col);
        enteredCollidersIDs.Remove(col.GetInstanceID());
        this.lastInteractedCollider = col;

        if (GetVolumeType() == "")
        {
            ExitVolume();
            return;
        }

        if (col.transform == Character_CustomModule_PlayerController.instance.transform)
        {
            RemoveVolumePriority();
        }

    }





    void EnterVolume(bool firedByPriority = false)
    {
        // Priority calls replace the collider with the player's character collider. A
        // Character-tagged collider without a CharacterHandler fires neither hook.
        if (firedByPriority)
            lastInteractedCollider = Character_CustomModule_PlayerController.instance.getCharacter.getCharacterCollider;

        if (lastInteractedCollider.CompareTag("Character"))
        {
            CharacterHandler character = lastInteractedCollider.transform.GetComponent<CharacterHandler>();

            if (character != null)
                OnCharacterEnter(character);
        }

        else OnNonCharacterEnter(lastInteractedCollider);
    }

    void ExitVolume(bool firedByPriority = false)
    {
        if (lastInteractedCollider == null)
            return;

        // Unlike EnterVolume, a collider on the Character layer also counts as a character here,
        // and a null collider returns without calling any hook.
        if (firedByPriority && Character_CustomModule_PlayerController.instance != null)
            lastInteractedCollider = Character_CustomModule_PlayerController.instance.getCharacter.getCharacterCollider;

        if (lastInteractedCollider != null)
        {
            if (lastInteractedCollider.CompareTag("Character") ||
                lastInteractedCollider.gameObject.layer == LayerMask.NameToLayer("Character"))
            {
                CharacterHandler character = lastInteractedCollider.GetComponent<CharacterHandler>();

                if (character != null)
                    OnCharacterExit(character);
            }

            else OnNonCharacterExit(lastInteractedCollider);
        }
    }

}
