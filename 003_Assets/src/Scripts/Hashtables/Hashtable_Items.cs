/*
 * Serialized list pairing string IDs with Data_Item assets, loaded via getHashtable and handed out
 * directly by getTable. Add, remove and both lookups are linear scans over that list, first match
 * wins, with null or "" returned on a miss. name is just a label refreshed from getRawItemName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Internal/Hashtable/Items")]
public class Hashtable_Items : ScriptableObject
{
    private static Hashtable_Items instance;
    /// <summary>
    /// Uses instance if set, else loads Internal/Hashtables/Hashtable Items from Resources.
    /// </summary>
    public static Hashtable_Items getHashtable
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            return (Hashtable_Items)Resources.Load("Internal/Hashtables/Hashtable Items");
        }
    }

    [SerializeField]
    private List<HashItem> table = new List<HashItem>();
    public List<HashItem> getTable { get { return table; } }

    /// <summary>
    /// Returns early when the ID already resolves to a live item; otherwise appends and runs
    /// CleanTable, which also clears any stale entry left under that ID.
    /// </summary>
    public void AddItemToTable(string id, Data_Item item)
    {
        if (GetItemByID(id))
        {
            return;
        }
        table.Add(new HashItem(id, item));
        CleanTable();
    }
    /// <summary>
    /// Removes only the first entry with this ID; any later duplicates stay.
    /// </summary>
    public void RemoveItemFromTable(string id)
    {
        for (int a = 0; a < table.Count; a++)
        {
            if (table[a].id == id)
            {
                table.RemoveAt(a);
                return;
            }
        }
    }
    public Data_Item GetItemByID(string id)
    {
        foreach (HashItem hash in table)
        {
            if (hash.id == id)
            {
                return hash.itemReference;
            }
        }
        return null;
    }
    public string GetIdByItem(Data_Item item)
    {
        foreach (HashItem hash in table)
        {
            if (hash.itemReference == item)
            {
                return hash.id;
            }
        }
        return "";
    }
    public void CleanTable()
    {
        // Decrementing after RemoveAt makes the loop revisit the shifted index.
        for (int a = 0; a < table.Count; a++)
        {
            if (table[a].itemReference == null)
            {
                table.RemoveAt(a);
                a--;
            }
        }
    }
    public void UpdateItemDisplayName(Data_Item item)
    {
        foreach (HashItem hash in table)
        {
            if (hash.itemReference == item)
            {
                hash.name = item.getRawItemName;
                break;
            }
        }
    }
    [System.Serializable]
    public class HashItem
    {
        public string name;
        public string id;
        public Data_Item itemReference;

        public HashItem(string id, Data_Item itemReference)
        {
            this.id = id;
            this.itemReference = itemReference;
        }
    }
}
