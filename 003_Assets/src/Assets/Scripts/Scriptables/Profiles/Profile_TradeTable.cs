/*
 * Inspector data for a trader: a localization name term, whether it can crack alluring ores, a
 * fixed list of offers and extra offer lists gated by a global flag check. Offers carry a
 * six-character random ID, and UpdateOfferIDs fills in any offer whose ID is still empty.
 */
using System;
using UnityEngine;
using I2.Loc;
using Sirenix.OdinInspector;

[ CreateAssetMenu( menuName = "Data/Profile/Trade Table" ) ]
public class Profile_TradeTable : ScriptableObject
{
    [ SerializeField ] [ TermsPopup("") ] string nameTerm = "";

    [ Space ]
    [ SerializeField ] private bool canCrackAlluringOres = false;

    [ Space ]
    [ SerializeField ] private TradeOffer[] tradeOffers;

    [ SerializeField ] [ Tooltip( "Those trading offers will show up only if their target global flag matches the defined value.") ] private ConditionedTradeOffer[] conditionedTradeOffer;

    #region Enum Definitions   
    /// <summary>
    /// Holds a flag, a value and a CheckType, plus the offers that depend on that flag.
    /// </summary>
    [ Serializable ]
    public struct ConditionedTradeOffer
    {
        public enum CheckType
        {
            EqualsTo, HigherThan, LesserThan
        }

        [ SerializeField ] GlobalSyncerFlag flag;
        [ SerializeField ] int flagValue;
        [ SerializeField ] CheckType flagCheckType;
        [ SerializeField ] TradeOffer[] tradeOffers;

        public GlobalSyncerFlag getFlag => flag;
        public int getFlagValue =>flagValue;
        public CheckType getFlagCheckType => flagCheckType;
        public TradeOffer[] getTradeOffers => tradeOffers;

        void UpdateOfferIDs()
        {
            foreach ( TradeOffer tO in tradeOffers )
            {
                if ( tO.getOfferID == "" )
                {
                    tO.ResetID();
                }
            }
        }
    }

    [ Serializable ] public class TradeOffer
    {
        [ SerializeField ] private Data_Item item;
        /// <summary>
        /// Not serialized, so only offers built through the quantity constructor report being
        /// alluring ores.
        /// </summary>
        private bool isAlluringOre = false;

        [ SerializeField ] private bool infiniteQuantity = true;
        /// <summary>
        /// Min(1) limits the inspector value only; the constructor stores quantity as given.
        /// </summary>
        [ SerializeField ] [ Min ( 1 ) ] private int quantity = 1;

        [ SerializeField ] [ ReadOnly ] string offerID = "";

        //Constructor used for spawning
        public TradeOffer(int quantity)
        {
            // Marks the offer as a limited alluring ore; its item and offer ID stay unset.
            this.isAlluringOre = true;
            this.infiniteQuantity = false;
            this.quantity = quantity;
        }

        #region Public Interface
        public Data_Item getItem => item;
        public bool getInfiniteQuantity => infiniteQuantity;
        public int getQuantity => quantity;
        public string getOfferID => offerID;
        public bool getIsAlluringOre => isAlluringOre;

        public void ResetID()
        {
            offerID = "";
            // Six picks from 62 letters and digits, e.g. a value like "aB3x9Q"; each call replaces
            // the previous ID.
            string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            for ( int i = 0; i < 6; i++ )
            {
                offerID += chars[UnityEngine.Random.Range(0, chars.Length)];
            }
        }
        #endregion
    }
    #endregion

    #region Accessors
    public bool getCanCrackAlluringOres => canCrackAlluringOres;
    public string getNameTerm => nameTerm;
    public TradeOffer[] getTradeOffers => tradeOffers;
    public ConditionedTradeOffer[] getConditionedTradeOffer => conditionedTradeOffer;
    #endregion

    void UpdateOfferIDs()
    {
        foreach ( TradeOffer tO in tradeOffers )
        {
            // Only blank IDs are regenerated, so existing IDs stay stable.
            if ( tO.getOfferID == "" )
            {
                tO.ResetID();
            }
        }
    }
}
