// Stand-in for the game itself, written for this project: not the game's code. Boot lays out what the
// game has when a run starts (its items, the feed, the font swapper, a room with the local player as
// master and the local character); the other members are what the game does when players join,
// items spawn and characters eat, for whoever drives the game.
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public static class GameWorld
{
    private static int _nextView = 900000;

    // name, id, groups, Chinese name
    private static readonly (string Name, ushort Id, Item.ItemTags Tags, string Chinese)[] Content =
    {
        ("Apple", 1, Item.ItemTags.Food, "苹果"),
        ("Mushroom", 2, Item.ItemTags.Food, "蘑菇"),
        ("Coconut", 3, Item.ItemTags.Food, "椰子"),
        ("CoconutHalf", 4, Item.ItemTags.Food, "半个椰子"),
        ("Bandages", 5, Item.ItemTags.Consumable, "绷带"),
        ("Antidote", 6, Item.ItemTags.Consumable, "解毒剂"),
        ("Lantern", 7, Item.ItemTags.Equipment, "灯笼"),
        ("Compass", 8, Item.ItemTags.Equipment, "指南针"),
        ("RopeSpool", 9, Item.ItemTags.Deployable, "绳索卷"),
        ("Piton", 10, Item.ItemTags.Deployable, "岩钉"),
        ("CursedSkull", 11, Item.ItemTags.Mystical, "诅咒头骨"),
        ("PandorasBox", 12, Item.ItemTags.Mystical, "潘多拉魔盒"),
        ("Guidebook", 13, Item.ItemTags.None, "指南书"),
        ("GuidebookPage", 14, Item.ItemTags.None, "指南书页"),
        ("Bugfix", 15, Item.ItemTags.None, "蜱虫")
    };

    public static PlayerConnectionLog Feed { get; private set; }

    public static void Boot()
    {
        ItemDatabase.Instance = new ItemDatabase();
        foreach (var entry in Content)
        {
            var prefab = new GameObject(entry.Name);
            prefab.SetActive(false);
            var item = prefab.AddComponent<Item>();
            item.itemID = entry.Id;
            item.itemTags = entry.Tags;
            item.UIData = new ItemUIData { icon = new Texture2D(2, 2) };
            ItemDatabase.Instance.itemLookup[entry.Id] = item;
            LocalizedText.Texts["NAME_" + entry.Name] = entry.Chinese;
        }
        Prefab("Coconut").gameObject.AddComponent<Action_ConsumeAndSpawn>().itemToSpawn = Prefab("CoconutHalf");
        Prefab("Guidebook").gameObject.AddComponent<Action_SpawnGuidebookPage>();
        Prefab("GuidebookPage").gameObject.AddComponent<Guidebook>();
        Prefab("Bugfix").gameObject.AddComponent<Bugfix>().bugItem = Prefab("Bugfix");
        AddStatus(Prefab("Mushroom"), CharacterAfflictions.STATUSTYPE.Poison);
        AddStatus(Prefab("Mushroom"), CharacterAfflictions.STATUSTYPE.Hunger);

        var swapper = new GameObject("FontFallbackSwapper").AddComponent<FontFallbackSwapper>();
        swapper.simplifiedChineseFont = TMP_FontAsset.CreateFontAsset(Font.CreateDynamicFontFromOSFont(new[] { "Noto Sans SC" }, 48));

        var feed = new GameObject("PlayerConnectionLog", typeof(RectTransform), typeof(PlayerConnectionLog));
        var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        text.transform.SetParent(feed.transform, false);
        Feed = feed.GetComponent<PlayerConnectionLog>();
        Feed.text = text.GetComponent<TextMeshProUGUI>();
        Feed.text.font = TMP_FontAsset.CreateFontAsset(Font.CreateDynamicFontFromOSFont(new[] { "Liberation Sans" }, 36));

        var local = new Photon.Realtime.Player(1, "Host", "user-host");
        PhotonNetwork.CurrentRoom = new Room("Room-1");
        PhotonNetwork.CurrentRoom.AddPlayer(local);
        PhotonNetwork.LocalPlayer = local;
        PhotonNetwork.MasterClient = local;
        Spawn(local);
    }

    public static Item Prefab(string name)
    {
        Item item;
        return ItemDatabase.TryGetItem(name, out item) ? item : null;
    }

    // A player joins the room and their character appears.
    public static Character Join(int actorNumber, string nickName, string userId)
    {
        var player = new Photon.Realtime.Player(actorNumber, nickName, userId);
        PhotonNetwork.CurrentRoom.AddPlayer(player);
        return Spawn(player);
    }

    private static Character Spawn(Photon.Realtime.Player owner)
    {
        var body = new GameObject("Character [" + owner.NickName + "]");
        var view = body.AddComponent<PhotonView>();
        view.Owner = owner;
        view.ViewID = owner.ActorNumber * 1000 + 1;
        var character = body.AddComponent<Character>();
        character.player = body.AddComponent<Player>();
        if (owner.IsLocal) Character.localCharacter = character;
        return character;
    }

    // A networked instance of an item prefab, owned by the player whose client instantiated it.
    public static Item SpawnItem(string prefabName, Photon.Realtime.Player owner)
    {
        var prefab = Prefab(prefabName);
        var body = new GameObject(prefab.name + "(Clone)");
        var view = body.AddComponent<PhotonView>();
        view.Owner = owner;
        view.ViewID = ++_nextView;
        var item = body.AddComponent<Item>();
        item.itemID = prefab.itemID;
        return item;
    }

    private static void AddStatus(Item item, CharacterAfflictions.STATUSTYPE status)
    {
        item.gameObject.AddComponent<Action_ModifyStatus>().statusType = status;
    }
}
