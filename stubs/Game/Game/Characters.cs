// Stand-in for the game's characters, players and water, written for this project: not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static Character localCharacter;

    public CharacterData data = new CharacterData();
    public CharacterRefs refs = new CharacterRefs();
    public Player player;
    public bool isZombie;

    public Vector3 Center
    {
        get { return transform.position; }
    }

    public PhotonView photonView
    {
        get { return GetComponent<PhotonView>(); }
    }

    public bool IsLocal
    {
        get { return photonView.IsMine; }
    }
}

public class CharacterData
{
    public bool isInWater;
}

public class CharacterRefs
{
    public CharacterItems items = new CharacterItems();
}

public class CharacterItems
{
    // Items this character dropped and may get back at a checkpoint.
    public List<PhotonView> droppedItems = new List<PhotonView>();
}

// The game's player: the inventory that sits beside a character.
public class Player : MonoBehaviour
{
    public const byte TempSlotID = 250;

    public ItemSlot[] itemSlots = { new ItemSlot(), new ItemSlot(), new ItemSlot() };
    public ItemSlot tempFullSlot = new ItemSlot();

    public ItemSlot GetItemSlot(byte slotID)
    {
        if (slotID == TempSlotID) return tempFullSlot;
        return slotID < itemSlots.Length ? itemSlots[slotID] : null;
    }
}

public class ItemSlot
{
    public Item prefab;

    public bool IsEmpty()
    {
        return prefab == null;
    }

    public string GetPrefabName()
    {
        return prefab.name;
    }
}

// Water keeps the characters inside it and tints them each update; the stand-in draws nothing.
public class WaterZone : MonoBehaviour
{
    private Dictionary<Character, float> trackedCharacters = new Dictionary<Character, float>();

    public void Enter(Character character)
    {
        trackedCharacters[character] = Time.time;
        UpdateCharacterVisuals();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCharacterVisuals()
    {
    }
}
