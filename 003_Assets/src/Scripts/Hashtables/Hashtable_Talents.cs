/*
 * Pairs talent IDs with Data_Talent assets in a serialized list that getHashtable loads from
 * Resources and getTable exposes. ID and reverse lookups scan in order and return the first hit,
 * or null and "" when nothing matches. Each add is followed by CleanTable, which removes entries
 * whose talent no longer exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Internal/Hashtable/Talents")]
public class Hashtable_Talents : ScriptableObject
{
    private static Hashtable_Talents instance;
    /// <summary>
    /// Falls back to Resources.Load of the talent table asset when instance is unset.
    /// </summary>
    public static Hashtable_Talents getHashtable
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            return (Hashtable_Talents)Resources.Load("Internal/Hashtables/Hashtable Talents");
        }
    }

    [SerializeField]
    private List<HashTalent> table = new List<HashTalent>();

    public List<HashTalent> getTable { get { return table; } }

    /// <summary>
    /// A live talent already stored under this ID makes the call a no-op.
    /// </summary>
    public void AddTalentToTable(string id, Data_Talent talent)
    {
        if (GetTalentByID(id))
        {
            return;
        }
        table.Add(new HashTalent(id, talent));
        CleanTable();
    }
    public Data_Talent GetTalentByID(string id)
    {
        foreach (HashTalent hash in table)
        {
            if (hash.id == id)
            {
                return hash.talentReference;
            }
        }
        return null;
    }

    public string GetIdByTalent(Data_Talent talent)
    {
        foreach (HashTalent hash in table)
        {
            if (hash.talentReference == talent)
            {
                return hash.id;
            }
        }
        return "";
    }
    public void CleanTable()
    {
        // The a-- after RemoveAt keeps consecutive null entries from slipping past.
        for (int a = 0; a < table.Count; a++)
        {
            if (table[a].talentReference == null)
            {
                table.RemoveAt(a);
                a--;
            }
        }
    }
    /// <summary>
    /// Labels the first matching entry with its unlocking family's name, or "New Talent " plus the
    /// talent ID when no family is set.
    /// </summary>
    public void UpdateTalentDisplayName(Data_Talent talent)
    {
        foreach (HashTalent hash in table)
        {
            if (hash.talentReference == talent)
            {
                if (talent.getUnlockedByFamily != null)
                {
                    hash.name = talent.getUnlockedByFamily.getFamilyName;
                }
                else
                {
                    hash.name = "New Talent " + talent.getTalentID;
                }
                break;
            }
        }
    }

    [System.Serializable]
    public class HashTalent
    {
        public string name;
        public string id;
        public Data_Talent talentReference;

        public HashTalent(string id, Data_Talent talentReference)
        {
            this.id = id;
            this.talentReference = talentReference;
        }
    }
}
