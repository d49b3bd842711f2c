// Stand-in for the host mod's window, written for this project: not the mod's code.
// The game's F6 opens the window; its pages are built the first time it opens.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using PeakSentinel.Ui.Pages;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeakSentinel.Ui
{
    using Player = Photon.Realtime.Player;

    public sealed class SentinelWindow
    {
        internal static readonly string[] Tabs = { "Cheats", "Items", "Players", "Log" };

        private readonly SentinelSettings _settings;
        private readonly Report _report;
        private GameObject _canvas;
        private Transform[] _pages;
        private PlayersPage _players;
        private LogPage _log;

        public SentinelWindow(SentinelSettings settings, Report report)
        {
            _settings = settings;
            _report = report;
        }

        public bool IsOpen
        {
            get { return _canvas != null && _canvas.activeSelf; }
        }

        public Transform Page(int index)
        {
            return _pages[index];
        }

        // F6.
        public void Toggle()
        {
            if (IsOpen) _canvas.SetActive(false);
            else Open();
        }

        public void Open()
        {
            if (_canvas == null) Build();
            _canvas.SetActive(true);
            _players.List.Refresh();
            _log.Refresh();
        }

        private void Build()
        {
            _canvas = new GameObject("Sentinel Canvas", typeof(RectTransform), typeof(Canvas));
            var ui = new SentinelUi();
            var context = new PageContext(ui, new SettingsBinder(ui), _report);
            var tabs = ui.Row(_canvas.transform);
            _pages = new Transform[Tabs.Length];
            for (int i = 0; i < Tabs.Length; i++)
            {
                _pages[i] = new GameObject(Tabs[i], typeof(RectTransform), typeof(VerticalLayoutGroup)).transform;
                _pages[i].SetParent(_canvas.transform, false);
                int index = i;
                ui.Button(tabs, Tabs[i], () => Show(index));
            }
            new CheatsPage(context, _pages[0], _settings.Detection);
            new ItemsPage(context, _pages[1], _settings.Protection);
            _players = new PlayersPage(context, _pages[2]);
            _log = new LogPage(context, _pages[3]);
            Show(0);
        }

        private void Show(int index)
        {
            for (int i = 0; i < _pages.Length; i++) _pages[i].gameObject.SetActive(i == index);
        }
    }

    // Blank placeholder art for the window.
    public sealed class UiSprites
    {
        public Sprite ButtonIdle { get; } = Blank();
        public Sprite Panel { get; } = Blank();
        public Sprite Card { get; } = Blank();
        public Sprite BarBackground { get; } = Blank();
        public Sprite BarHandle { get; } = Blank();

        private static Sprite Blank()
        {
            return Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        }
    }

    // Builds the window's controls.
    public sealed class SentinelUi
    {
        public SentinelUi()
        {
            Font = TMP_FontAsset.CreateFontAsset(UnityEngine.Font.CreateDynamicFontFromOSFont(new[] { "Liberation Sans" }, 18));
        }

        public TMP_FontAsset Font { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public UiSprites Sprites { get; } = new UiSprites();

        public TextMeshProUGUI Label(Transform parent, string text, float size)
        {
            var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            label.transform.SetParent(parent, false);
            var value = label.GetComponent<TextMeshProUGUI>();
            value.font = Font;
            value.fontSize = size;
            value.text = text;
            return value;
        }

        public RectTransform Row(Transform parent)
        {
            var row = new GameObject("Row", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            row.transform.SetParent(parent, false);
            return (RectTransform)row.transform;
        }

        public UnityEngine.UI.Button Button(Transform parent, string label, UnityAction click)
        {
            var host = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(UnityEngine.UI.Button));
            host.transform.SetParent(parent, false);
            host.GetComponent<Image>().sprite = Sprites.ButtonIdle;
            Label(host.transform, label, 18f);
            var button = host.GetComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener(click);
            return button;
        }

        // A row holding the switch's box and its label.
        public UnityEngine.UI.Toggle Toggle(Transform parent, string label, float size, bool on, UnityAction<bool> changed)
        {
            var row = new GameObject("Toggle", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(UnityEngine.UI.Toggle));
            row.transform.SetParent(parent, false);
            var box = new GameObject("Box", typeof(RectTransform), typeof(Image));
            box.transform.SetParent(row.transform, false);
            box.GetComponent<Image>().sprite = Sprites.Card;
            Label(row.transform, label, size);
            var toggle = row.GetComponent<UnityEngine.UI.Toggle>();
            toggle.targetGraphic = box.GetComponent<Image>();
            toggle.SetIsOnWithoutNotify(on);
            toggle.onValueChanged.AddListener(changed);
            return toggle;
        }

        public ScrollRect ScrollList(Transform parent)
        {
            var root = new GameObject("Scroll", typeof(RectTransform), typeof(ScrollRect));
            root.transform.SetParent(parent, false);
            var content = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup));
            content.transform.SetParent(root.transform, false);
            var scroll = root.GetComponent<ScrollRect>();
            scroll.content = (RectTransform)content.transform;
            return scroll;
        }
    }

    // Ties a switch to a setting: flipping the switch sets the setting.
    public sealed class SettingsBinder
    {
        private readonly SentinelUi _ui;

        public SettingsBinder(SentinelUi ui)
        {
            _ui = ui;
        }

        public UnityEngine.UI.Toggle Bind(Transform parent, string label, ConfigEntry<bool> entry)
        {
            return _ui.Toggle(parent, label, 18f, entry.Value, value => entry.Value = value);
        }

        public UnityEngine.UI.Toggle BindPair(Transform parent, string label, ConfigEntry<bool> first, string secondLabel, ConfigEntry<bool> second, float width)
        {
            var row = _ui.Row(parent);
            var toggle = Bind(row, label, first);
            toggle.gameObject.AddComponent<LayoutElement>().preferredWidth = width;
            Bind(row, secondLabel, second);
            return toggle;
        }
    }

    public sealed class PageContext
    {
        public PageContext(SentinelUi ui, SettingsBinder binder, Report report)
        {
            Ui = ui;
            Binder = binder;
            Report = report;
        }

        public SentinelUi Ui { get; }
        public SettingsBinder Binder { get; }
        public Report Report { get; }
    }

    public sealed class PlayerRowView
    {
        public PlayerRowView(TMP_Text name)
        {
            Name = name;
        }

        public TMP_Text Name { get; }
    }

    // One row for each player in the room (players only join here); a click shows the player's profile.
    public sealed class PlayerListView
    {
        private readonly Dictionary<int, PlayerRowView> _rowViews = new Dictionary<int, PlayerRowView>();
        private readonly SentinelUi _ui;
        private readonly Transform _list;
        private readonly PlayerProfileView _profile;

        public PlayerListView(SentinelUi ui, Transform parent, PlayerProfileView profile)
        {
            _ui = ui;
            _list = ui.ScrollList(parent).content;
            _profile = profile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            foreach (var player in PhotonNetwork.PlayerList)
            {
                if (!_rowViews.TryGetValue(player.ActorNumber, out var row))
                {
                    int actor = player.ActorNumber;
                    var button = _ui.Button(_list, string.Empty, () => _profile.Show(actor));
                    _rowViews[actor] = row = new PlayerRowView(button.GetComponentInChildren<TMP_Text>(true));
                }
                row.Name.text = "<noparse>" + player.NickName + "</noparse>";
            }
        }
    }

    public sealed class PlayerActions
    {
        private readonly Report _report;

        public PlayerActions(Report report)
        {
            _report = report;
        }

        public Player Find(int actor)
        {
            return PhotonNetwork.CurrentRoom.GetPlayer(actor);
        }

        public void Trust(Player player)
        {
            _report.Trust.Trust(player);
        }

        public void Distrust(Player player)
        {
            _report.Trust.Distrust(player);
        }
    }

    // One player's name and the host's trust switch for them.
    public sealed class PlayerProfileView
    {
        private readonly SentinelUi _ui;
        private readonly Transform _root;
        private readonly TMP_Text _name;
        private readonly UnityEngine.UI.Toggle _trust;
        private readonly PlayerActions _actions;
        private readonly Report _report;

        public PlayerProfileView(SentinelUi ui, Transform parent, Report report)
        {
            _ui = ui;
            _report = report;
            _actions = new PlayerActions(report);
            _root = new GameObject("Profile", typeof(RectTransform), typeof(VerticalLayoutGroup)).transform;
            _root.SetParent(parent, false);
            _name = ui.Label(_root, string.Empty, 22f);
            _trust = ui.Toggle(_root, "Trust this player", 19f, false, OnTrustChanged);
        }

        public int Actor { get; private set; }

        public void Show(int actor)
        {
            Actor = actor;
            Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            var player = _actions.Find(Actor);
            _root.gameObject.SetActive(player != null);
            if (player == null) return;
            _name.text = "<noparse>" + player.NickName + "</noparse>";
            _trust.gameObject.SetActive(!player.IsLocal);
            _trust.SetIsOnWithoutNotify(_report.Trust.IsTrusted(player));
        }

        private void OnTrustChanged(bool on)
        {
            var player = _actions.Find(Actor);
            if (on) _actions.Trust(player);
            else _actions.Distrust(player);
            Refresh();
        }
    }
}

namespace PeakSentinel.Ui.Pages
{
    public sealed class CheatsPage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CheatsPage(PageContext context, Transform page, DetectionSettings settings)
        {
            context.Ui.Label(page, "Cheat detection", 24f);
            var list = context.Ui.ScrollList(page).content;
            context.Binder.BindPair(list, "Detect kills, pushes and curses on other players", settings.HarmToOthers, "Block harm to other players", settings.BlockHarmToOthers, 420f);
            context.Ui.Label(list, "Attackers are recorded in the log even when nothing is blocked.", 14f);
        }
    }

    public sealed class ItemsPage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ItemsPage(PageContext context, Transform page, ProtectionSettings settings)
        {
            context.Ui.Label(page, "Item protection", 24f);
            context.Binder.Bind(page, "Block cheat item spawns", settings.BlockCheatSpawns);
            context.Ui.Label(page, "Items that other players spawn from nothing are removed.", 14f);
        }
    }

    public sealed class PlayersPage
    {
        public PlayersPage(PageContext context, Transform page)
        {
            List = new PlayerListView(context.Ui, page, new PlayerProfileView(context.Ui, page, context.Report));
        }

        public PlayerListView List { get; }
    }

    // The findings, newest last, and the report's export.
    public sealed class LogPage
    {
        private readonly PageContext _context;
        private readonly Transform _list;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogPage(PageContext context, Transform page)
        {
            _context = context;
            context.Ui.Label(page, "Findings", 24f);
            context.Ui.Button(page, "Export report", () => context.Ui.Label(page, "Saved to " + context.Report.Export(), 14f));
            _list = context.Ui.ScrollList(page).content;
        }

        public void Refresh()
        {
            foreach (Transform line in _list) Object.Destroy(line.gameObject);
            foreach (var finding in _context.Report.Findings) _context.Ui.Label(_list, LineOf(finding), 14f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string LineOf(Finding finding)
        {
            return Report.LineOf(finding);
        }
    }
}
