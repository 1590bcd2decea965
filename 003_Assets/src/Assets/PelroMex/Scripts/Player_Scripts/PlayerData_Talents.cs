/*
 * Keeps the player's talent ranks as a serializable list of TalentMeta entries behind a lazily
 * created shared instance, and answers rank, modifier and acquisition queries by scanning that
 * list for the matching talent. Rank changes go through TalentMeta.SetRank, which clamps the rank,
 * stores it and raises delegate_talentAcquisition with the new and old rank. After save data is
 * loaded, PostLoadInit re-runs each stored talent's effects through that same delegate, while
 * Reset announces rank -1 for every entry before dropping them all.
 */
using UnityEngine;
using System.Collections.Generic;

[ System.Serializable ]
public class PlayerData_Talents
{
    [SerializeField] private List<TalentMeta> talentMetas = new List<TalentMeta>();

    private static PlayerData_Talents _instance;

    public static PlayerData_Talents instance
    {
        get
        {
            if ( _instance == null )
            {
                _instance = new PlayerData_Talents();

            }
            return _instance;
        }
    }

    public List<TalentMeta> getTalentMetas => talentMetas;

    /// <summary>
    /// Updates an existing entry or creates one; the TalentMeta constructor adds itself to the
    /// shared instance's list and sets the rank, so the SetRank call after it only changes
    /// something when the requested rank differs from what the constructor stored.
    /// </summary>
    public void SetTalentRank( Data_Talent talent, int rank )
    {
        TalentMeta target = GetTalentMeta( talent );

        //If the player does not have this talent on their file
        if ( target == null )
        {   
            target = new TalentMeta( talent, rank );             
        }

        target.SetRank( rank );
    }

    TalentMeta GetTalentMeta( Data_Talent talent )
    {
        foreach( TalentMeta meta in talentMetas )
        {
            if ( meta.getTalent == talent )
            {
                return meta;
            }
        }
        return null;
    }

    public int GetTalentRank( Data_Talent talent )
    {
        foreach ( TalentMeta meta in talentMetas )
        {
            if ( meta.getTalent == talent )
            {
                return meta.getTalentRank;
            }
        }
        // -1 means the talent has no entry, the same value an unacquired entry holds.
        return -1;
    }

    public float GetCurrentTalentRankModifier( Data_Talent talent )
    {
        foreach ( TalentMeta meta in talentMetas )
        {
            if ( meta.getTalent == talent )
            {
                return meta.getTalent.GetPassiveModifierAmount(meta.getTalentRank, false);
            }
        }
        return 0f;
    }

    public bool IsTalentAquired( Data_Talent talent )
    {
        // A null talent counts as acquired, so an empty requirement is always met.
        if ( talent == null )
        {
            return true;
        }
        foreach ( TalentMeta meta in talentMetas )
        {
            if ( meta.getTalent == talent )
            {
                return meta.didAcquire;
            }
        }
        return false;
    }

    //This will be executed only when syncing the save data
    public void PostLoadInit()
    {
        //For each talent we loaded, get its reference and re-executed it's on acquire effect
        foreach ( TalentMeta meta in talentMetas )
        {
            //If we reset this talent; skip it
            if ( meta.getTalentRank == -1 )
            {
                continue;
            }

            // Pulls a stored rank back into range without notifying, e.g. a saved rank 4 with
            // getMaxRanks 3 becomes 2.
            if ( meta.getTalentRank >= meta.getTalent.getMaxRanks )
            {
                meta.SetRank_DoNotUse( meta.getTalent.getMaxRanks - 1);
            }

            PlayerData_Hunt.instance.SetAbsorbCount( meta.getTalent.getUnlockedByFamily, PlayerData_Hunt.instance.GetAbsorbCount( meta.getTalent.getUnlockedByFamily ) );

            this.SetTalentRank( meta.getTalent, meta.getTalentRank );

            // The rank passed to SetTalentRank just above is the entry's own, so SetRank returns
            // early without notifying; the delegate is raised here with old rank -1 so listeners
            // re-apply the talent.
            instance.delegate_talentAcquisition?.Invoke( meta.getTalent, meta.getTalentRank, -1 );
        }
    }

    public void Reset()
    {
        foreach ( TalentMeta meta in talentMetas )
        { 
            // Each entry is announced at rank -1 before the list is cleared, so listeners see
            // every talent removed.
            SetTalentRank(meta.getTalent, -1);
        }
        talentMetas.Clear();
    }

    [ System.Serializable]
    public class TalentMeta
    {
        /// <summary>
        /// Not serialized, so after loading it is null until getTalent looks it up by talentID.
        /// </summary>
        Data_Talent talent;
        [ SerializeField ] [ HideInInspector ] [ Tooltip( "This will be used to find a reference to the talent's scriptable object when loading a game." ) ] string talentID = "";
        [ SerializeField ] int talentRank = -1;
        
        public TalentMeta( Data_Talent talent, int rank )
        {
            this.talent = talent;
            talentID = talent.getTalentID;
            if ( rank < 0 )
            {
                rank = 0;
            }
            instance.talentMetas.Add( this );
            SetRank( rank );
        }

        public Data_Talent getTalent
        {
            get
            {
                if ( talent != null )
                {
                    return talent;
                }

                talent = Hashtable_Talents.getHashtable.GetTalentByID(talentID);
                return talent;
            }
        }

        public int getTalentRank => talentRank;
        public bool didAcquire => talentRank > -1;

        public void SetRank( int newRank )
        {            
            // Caps the rank at the highest index, e.g. getMaxRanks 3 turns a request for 5 into 2.
            if (newRank > talent.getMaxRanks - 1)
            {
                newRank = talent.getMaxRanks - 1;
            }
            if ( talentRank == newRank )
            {
                return;
            }

            int oldIndex = talentRank;
            talentRank = newRank;
            instance.delegate_talentAcquisition?.Invoke(talent, newRank, oldIndex);

            // Reaching rank 0 on a talent whose unlocking family is a boss counts one more great
            // prey consumed.
            if (talent.getUnlockedByFamily.getIsBoss && newRank == 0)
            {
                SyncHandler.getGeneralData.count_greatPreyConsumed++;
            }
        }

        public void SetRank_DoNotUse( int newRank )
        {
            talentRank = newRank;
        }
    }

    public delegate void Delegate_NewTalentRank( Data_Talent talent, int newRank, int oldRank );

    public Delegate_NewTalentRank delegate_talentAcquisition;
}
