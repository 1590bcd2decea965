/*
 * Maps string IDs to Data_Attribute assets in a serialized list reached through getHashtable.
 * Lookups both ways scan linearly, return the first match, and give null or "" on a miss. Adding
 * runs CleanTable, which drops entries whose attribute is missing or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Internal/Hashtable/Attributes")]
public class Hashtable_Attributes : ScriptableObject
{
    private static Hashtable_Attributes instance;
    /// <summary>
    /// Returns instance when set, otherwise loads the asset from its Resources path.
    /// </summary>
    public static Hashtable_Attributes getHashtable
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            return (Hashtable_Attributes)Resources.Load("Internal/Hashtables/Hashtable Attributes");
        }
    }
    [SerializeField]
    private List<HashAttributes> table = new List<HashAttributes>();

    /// <summary>
    /// A live attribute under this ID blocks the add; if that entry's attribute is gone, the new
    /// entry is added and CleanTable then removes the stale one.
    /// </summary>
    public void AddAttributeToTable(string id, Data_Attribute attribute)
    {
        if (GetAttributeByID(id))
        {
            return;
        }
        table.Add(new HashAttributes(id, attribute));
        CleanTable();
    }
    public Data_Attribute GetAttributeByID(string id)
    {
        foreach (HashAttributes hash in table)
        {
            if (hash.id == id)
            {
                return hash.attributeReference;
            }
        }
        return null;
    }

    public string GetIdByAttribute(Data_Attribute att)
    {
        foreach (HashAttributes hash in table)
        {
            if (hash.attributeReference == att)
            {
                return hash.id;
            }
        }
        return "";
    }


    public void CleanTable()
    {
        // a-- rechecks the element that shifted into the freed index, so back-to-back null entries
        // are all removed.
        for (int a = 0; a < table.Count; a++)
        {
            if (table[a].attributeReference == null)
            {
                table.RemoveAt(a);
                a--;
            }
        }
    }
    /// <summary>
    /// Copies the localized attribute name into the first matching entry's label.
    /// </summary>
    public void UpdateAttributeDisplayName(Data_Attribute att)
    {
        foreach (HashAttributes hash in table)
        {
            if (hash.attributeReference == att)
            {
                hash.name = att.getAttributeName;
                break;
            }
        }
    }

    [System.Serializable]
    public class HashAttributes
    {
        public string name;
        public string id;
        public Data_Attribute attributeReference;

        public HashAttributes(string id, Data_Attribute attributeReference)
        {
            this.id = id;
            this.attributeReference = attributeReference;
        }
    }
}
