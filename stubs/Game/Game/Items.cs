// Stand-in for the game's own item types, written for this project: not the game's code.
// Items, their database, the game's Chinese item texts and the item actions that the plug-in reads.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Item : MonoBehaviour
{
    // The groups an item belongs to in the game's own data.
    [Flags]
    public enum ItemTags
    {
        None = 0,
        Food = 2,
        Consumable = 4,
        Equipment = 8,
        Deployable = 16,
        Mystical = 32
    }

    public ushort itemID;
    public ItemUIData UIData;
    public ItemTags itemTags;

    // The display name in the game's language: the localized NAME_ text of the prefab name.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetName()
    {
        return LocalizedText.GetText("NAME_" + name.Replace("(Clone)", string.Empty).Trim(), false);
    }
}

public class ItemUIData
{
    public Texture2D icon;
}

// The game's item database: every item prefab by its id.
public class ItemDatabase : UnityEngine.Object
{
    public static ItemDatabase Instance { get; set; }

    public Dictionary<ushort, Item> itemLookup = new Dictionary<ushort, Item>();

    public static bool TryGetItem(string prefabName, out Item item)
    {
        item = null;
        foreach (Item candidate in Instance.itemLookup.Values)
        {
            if (candidate.name == prefabName)
            {
                item = candidate;
                return true;
            }
        }
        return false;
    }
}

// The game's texts in its current language, which the stand-in game runs in Simplified Chinese.
public static class LocalizedText
{
    internal static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

    public static string GetText(string id, bool printDebug)
    {
        string text;
        return Texts.TryGetValue(id, out text) ? text : "LOC: " + id;
    }
}

// Eating the item spawns another item in its place (cooking, opening).
public class Action_ConsumeAndSpawn : MonoBehaviour
{
    public Item itemToSpawn;
}

public class Action_SpawnGuidebookPage : MonoBehaviour
{
}

// Eating the item changes one of the eater's statuses.
public class Action_ModifyStatus : MonoBehaviour
{
    public CharacterAfflictions.STATUSTYPE statusType;
}

public class Guidebook : MonoBehaviour
{
}

public class Bugfix : MonoBehaviour
{
    public Item bugItem;
}

public class CharacterAfflictions
{
    public enum STATUSTYPE
    {
        Injury,
        Hunger,
        Cold,
        Poison,
        Crab,
        Curse,
        Drowsy,
        Weight,
        Hot,
        Thorns,
        Spores,
        Web
    }
}
