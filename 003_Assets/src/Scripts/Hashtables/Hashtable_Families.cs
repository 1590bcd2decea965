/*
 * Keeps ID-to-Profile_Family pairs as a serialized list, fetched through getHashtable and also
 * exposed whole through getTable. Each query walks the list and stops at the first hit, yielding
 * null or "" when nothing matches; CleanTable prunes entries whose family has been lost or
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Internal/Hashtable/Families")]
public class Hashtable_Families : ScriptableObject
{
    private static Hashtable_Families instance;
    /// <summary>
    /// Hands back instance if set; otherwise Resources.Load fetches Internal/Hashtables/Hashtable
    /// Families.
    /// </summary>
    public static Hashtable_Families getHashtable
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            return (Hashtable_Families)Resources.Load("Internal/Hashtables/Hashtable Families");
        }
    }

    [SerializeField]
    private List<HashFamily> table = new List<HashFamily>();

    public List<HashFamily> getTable { get { return table; } }

    /// <summary>
    /// Skipped when the ID already maps to a live family; a dead entry under the same ID doesn't
    /// block it, and the CleanTable call right after removes that dead entry. A null
    /// familyReference is added and then removed at once.
    /// </summary>
    public void AddFamilyToTable(string id, Profile_Family familyReference)
    {
        if (GetFamilyByID(id))
        {
            return;
        }
        table.Add(new HashFamily(id, familyReference));
        CleanTable();
    }
    public Profile_Family GetFamilyByID(string id)
    {
        foreach (HashFamily hash in table)
        {
            if (hash.id == id)
            {
                return hash.familyReference;
            }
        }
        return null;
    }

    public string GetIdByFamily(Profile_Family family)
    {
        foreach (HashFamily hash in table)
        {
            if (hash.familyReference == family)
            {
                return hash.id;
            }
        }
        return "";
    }

    /// <summary>
    /// Exact, case-sensitive comparison of getFamilyName; the first hit wins.
    /// </summary>
    public Profile_Family GetFamilyByName(string familyName)
    {
        foreach (HashFamily hash in table)
        {
            if (hash.familyReference.getFamilyName == familyName)
            {
                return hash.familyReference;
            }
        }
        return null;
    }

    public void CleanTable()
    {
        // Stepping a back after each removal keeps the next entry from being skipped.
        for (int a = 0; a < table.Count; a++)
        {
            if (table[a].familyReference == null)
            {
                table.RemoveAt(a);
                a--;
            }
        }
    }
    public void UpdateFamilyDisplayName(Profile_Family family)
    {
        foreach (HashFamily hash in table)
        {
            if (hash.familyReference == family)
            {
                hash.name = family.getFamilyName;
                break;
            }
        }
    }
    [System.Serializable]
    public class HashFamily
    {
        public string name;
        public string id;
        public Profile_Family familyReference;

        public HashFamily(string id, Profile_Family familyReference)
        {
            this.id = id;
            this.familyReference = familyReference;
        }
    }
}
