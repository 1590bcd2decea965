/*
 * Keeps the player's bestiary progress: one Hunt record per creature family the player has exposed
 * or absorbed, plus a hunt-point balance and a global bestiary notification flag. Records are
 * looked up by comparing family name strings, and the first match wins. Absorbing, exposing and
 * setting counts either update an existing record or append a new one, and listeners are told
 * through the public delegates. Only names, counts, times and flags are serialized, so
 * PostLoadInit must run after loading to relink each record to its family profile before any count
 * is changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData_Hunt
{
    public delegate void Delegate_OnAbsorbCountChange( Profile_Family family, int newCount );
    public delegate void Delegate_ProfileFamily( Profile_Family family );

    /// <summary>
    /// Lazily created on first access, so any caller, including the Hunt constructor, shares this
    /// one object.
    /// </summary>
    private static PlayerData_Hunt _instance;
    [SerializeField] private List<Hunt> hunts = new List<Hunt>();
    [SerializeField] private int huntPoints;
    /// <summary>
    /// Set whenever any Hunt is created or reaches its talent threshold; cleared only by
    /// ClearBestiaryNotification or Reset.
    /// </summary>
    [SerializeField] private bool showBestiaryNotification;

    public Delegate_OnAbsorbCountChange delegate_onAbsorbCountChange;
    public Delegate_ProfileFamily delegate_onNewFamilyExpose;
    public Delegate_Int delegate_newHuntPointsAmount;
    public Delegate_Int delegate_huntPointsGained;

    public static PlayerData_Hunt instance
    {
        get
        {
            if (_instance != null)
                return _instance;

            _instance = new PlayerData_Hunt();
            return _instance;
        }
    }

    public List<Hunt> getHunts
    {
        get { return hunts; }
    }
    public int getHuntPoints
    {
        get { return huntPoints; }
    }
    public bool getShowNotification
    {
        get { return showBestiaryNotification; }
    }
    /// <summary>
    /// Advanced and refund points are not stored here; they are read live from the inventory.
    /// </summary>
    public int getAdvancedHuntPoints
    {
        get { return PlayerData_Inventory.instance.getAdvancedHuntPointsCount; }
    }
    public int getRefundPoints
    {
        get { return PlayerData_Inventory.instance.getRefundPointsCount; }
    }

    public PlayerData_Hunt()
    {
    }
    /// <summary>
    /// Zero is ignored, so it raises no events. The balance never drops below 0: with 3 points, an
    /// amount of -5 gives 0. With 3 points, an amount of 4 (not a refund) adds 4 to the collected
    /// statistic, raises the gained event with 4 and the new-amount event with 7. Refunds and
    /// losses raise only the new-amount event.
    /// </summary>
    public void ModifyHuntPoints( int amount, bool isRefund = false )
    {
        if ( amount == 0 )
            return;

        huntPoints = Mathf.Max ( huntPoints + amount, 0 );
        if (amount > 0 && !isRefund)
        {
            SyncHandler.getGeneralData.count_huntPointsCollected += amount;
            delegate_huntPointsGained?.Invoke ( amount );
        }
        delegate_newHuntPointsAmount?.Invoke ( huntPoints );
    }
    /// <summary>
    /// Returns -1 for a null or unknown family. An exposed family that has never been absorbed
    /// returns 0.
    /// </summary>
    public int GetAbsorbCount( Profile_Family family )
    {
        if ( family == null )
            return -1;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
                return hunts[i].absorbCount;
        }
        return -1;
    }
    /// <summary>
    /// The time is the total play time captured when the record was created; -1 means null or
    /// unknown.
    /// </summary>
    public float GetExposeTime( Profile_Family family )
    {
        if ( family == null )
            return -1;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
                return hunts[i].getExposeTime;
        }
        return -1;
    }
    public bool GetIsShowingNotification( Profile_Family family )
    {
        if ( family == null )
            return false;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
                return hunts[i].getShowNotification;
        }
        return false;
    }
    /// <summary>
    /// Clears only the first record with a matching name; an unknown family does nothing.
    /// </summary>
    public void ClearNotification( Profile_Family family )
    {
        if ( family == null )
            return;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
            {
                hunts[i].ClearNotification();
                return;
            }
        }
    }
    public void ClearBestiaryNotification()
    {
        showBestiaryNotification = false;
    }
    /// <summary>
    /// The global prey-consume statistic counts every non-null call, whether the family is new or
    /// not.
    /// </summary>
    public void IncreaseAbsorbCount( Profile_Family family )
    {
        if ( family == null )
            return;

        SyncHandler.getGeneralData.count_totalPreyConsumes++;

        for( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
            {
                // Fills in a profile that PostLoadInit could not resolve, before the absorbCount
                // setter below reads it.
                if(hunts[i].familyProfile == null)
                    hunts[i].familyProfile = family;

                // Goes through the Hunt setter, which may unlock the talent notification and
                // always raises the count-change event.
                hunts[i].absorbCount++;

                return;
            }
        }

        // First absorb of a family: the record starts at 1 and is created directly, so the Hunt
        // setter and its threshold check do not run here.
        hunts.Add ( new Hunt ( family.getFamilyName, 1, family ) );

        // The boss unlock path is reached only when the family had no record before this call.
        if ( family.getIsBoss && family.getAbsorbCount >= family.linkedTalent.getHuntsRequired )
        {
            PlayerData_Talents.instance.SetTalentRank ( family.linkedTalent, 0 );
            if ( Character_CustomModule_PlayerController.playerCharacter != null )
            {
                Character_CustomModule_PlayerController.playerCharacter.TakeHeal ( 9000, false );
                Character_CustomModule_PlayerAttributesHandler.instance.breath += 9000;
            }

            // The delayed message is shown only when a prefab is set and
            // GameHandler.getGameStartTime is above 5.
            if ( family.getMessagePrefab != null
                && GameHandler.getGameStartTime > 5 )
            {
                // This class is not a MonoBehaviour, so the coroutine is hosted on the GameHandler
                // instance.
                GameHandler.instance.StartCoroutine ( DisplayMessageDelay( family.getMessagePrefab, family.getMessageDelayTime ) );
            }

            if ( family.getOnUnlockAchievement != null )
                family.getOnUnlockAchievement.UnlockAchievement();

            if ( family.getCurrencyOnUnlock > 0 )
                PlayerData_Inventory.instance.ModifyCurrency ( family.getCurrencyOnUnlock, true );
        }

        delegate_onAbsorbCountChange?.Invoke ( family, 1 );
        delegate_onNewFamilyExpose?.Invoke ( family );
    }
    IEnumerator DisplayMessageDelay( GameObject messagePrefab, float delayTime )
    {
        yield return new WaitForSeconds( delayTime );
        GUI_InteractiveMessageHandler.instance.DisplayMessage ( messagePrefab );
    }
    /// <summary>
    /// Adds a record with 0 absorbs only if the family is not already listed, so exposing twice
    /// raises the event once.
    /// </summary>
    public void ExposeFamily( Profile_Family family )
    {
        if ( family == null )
            return;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
            {
                return;
            }
        }
        hunts.Add ( new Hunt ( family.getFamilyName, 0, family ) );
        delegate_onNewFamilyExpose?.Invoke ( family );
    }
    public bool IsFamilyExposed( Profile_Family family )
    {
        if ( family == null )
            return false;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
                return true;
        }
        return false;
    }
    /// <summary>
    /// An existing record goes through the Hunt setter. A missing family gets a new record with the
    /// given count, which skips the setter's threshold check.
    /// </summary>
    public void SetAbsorbCount( Profile_Family family, int count )
    {
        if ( family == null )
            return;

        for ( int i = 0; i < hunts.Count; i++ )
        {
            if ( hunts[i].getFamilyName == family.getFamilyName )
            {
                hunts[i].absorbCount = count;
                return;
            }
        }
        hunts.Add ( new Hunt ( family.getFamilyName, count, family ) );
        delegate_onAbsorbCountChange?.Invoke( family, 1 );
    }

    /// <summary>
    /// _familyProfile is not serialized, so every loaded record has to be relinked by name. A name
    /// the table cannot resolve leaves that profile null.
    /// </summary>
    public void PostLoadInit()
    {
        for ( int i = 0; i < hunts.Count; i++ )
        {
            hunts[i].familyProfile = Hashtable_Families.getHashtable.GetFamilyByName ( hunts[i].getFamilyName );
        }
    }
    /// <summary>
    /// Before the list is cleared, each record is set to -1 through SetAbsorbCount, so listeners
    /// receive -1 for every known family. Records with a null profile are skipped by the null check
    /// there.
    /// </summary>
    public void Reset()
    {
        for( int i = 0; i < hunts.Count; i ++ )
        {
            SetAbsorbCount ( hunts[i].familyProfile, -1 );
        }
        hunts.Clear();

        showBestiaryNotification = false;

        huntPoints = 0;
    }

    [System.Serializable]
    public class Hunt
    {
        [SerializeField] private int _absorbCount;
        [SerializeField] private string familyName = ""; //link to name in familyProfile
        /// <summary>
        /// Runtime-only link; it is restored by PostLoadInit or by IncreaseAbsorbCount.
        /// </summary>
        private Profile_Family _familyProfile;
        [SerializeField] private float exposeTime;
        [SerializeField] private bool showNotification;

        /// <summary>
        /// Creating any record raises both this record's flag and the global bestiary flag through
        /// the shared instance.
        /// </summary>
        public Hunt( string family, int count, Profile_Family familyProfile )
        {
            familyName = family;
            _familyProfile = familyProfile;
            _absorbCount = count;
            exposeTime = SyncHandler.instance.getTotalPlayTime;
            showNotification = true;
            PlayerData_Hunt.instance.showBestiaryNotification = true;
        }
        public string getFamilyName
        {
            get { return familyName; }
        }
        public int absorbCount
        {
            get { return _absorbCount; }
            // Fires the unlock notification only when the count exactly equals the talent's
            // required hunts while the talent rank is still -1. With 3 required, going from 2 to 3
            // triggers it, but 4 does not. The setter reads familyProfile, so the profile must be
            // linked first.
            set
            {
                _absorbCount = value;
                if ( familyProfile.linkedTalent != null
                    && PlayerData_Talents.instance.GetTalentRank ( familyProfile.linkedTalent ) == -1
                    && _absorbCount == familyProfile.linkedTalent.getHuntsRequired)
                {
                    showNotification = true;
                    PlayerData_Hunt.instance.showBestiaryNotification = true;
                    if ( familyProfile.getOnUnlockAchievement != null )
                        familyProfile.getOnUnlockAchievement.UnlockAchievement();
                }

                // Raised on every assignment, including repeated values.
                PlayerData_Hunt.instance.delegate_onAbsorbCountChange?.Invoke ( familyProfile, _absorbCount );
            }
        }
        public Profile_Family familyProfile
        {
            get { return _familyProfile; }
            set { _familyProfile = value; }
        }
        public float getExposeTime
        {
            get { return exposeTime; }
        }
        public bool getShowNotification
        {
            get { return showNotification; }
        }
        public void ClearNotification()
        {
            showNotification = false;
        }
    }
}
