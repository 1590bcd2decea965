/*
 * Maps controller element names to sprite indices through a lazily loaded ScriptableObject
 * singleton. GetIconIndex returns a name's position in the serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Internal/Hashtable/Input Icons")]
public class InputIconsHashtable : ScriptableObject
{
    private static InputIconsHashtable instance;
    public static InputIconsHashtable getHashtable
    {
        get
        {
            if (instance == null)
            {
                instance = (InputIconsHashtable)Resources.Load("Internal/Hashtables/Hashtable Input Icons");
                // If no asset exists at that resources path, an empty in-memory instance is used,
                // so every lookup returns -1.
                if (instance == null) instance = CreateInstance<InputIconsHashtable>();
            }
            return instance;
        }
    }

    [SerializeField, Tooltip("Controller element names in the order of their sprites in the input sprite asset.")]
    private List<string> table = new List<string>();

    public int GetIconIndex(string inputName)
    {
        // If a name appears more than once, the first match wins.
        return table.IndexOf(inputName);
    }
}
