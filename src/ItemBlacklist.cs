/*
 * Keeps a user-chosen set of item keys in memory, loaded from a text file in the BepInEx config
 * folder, and rewrites the whole file in sorted order whenever a key is added or removed. Items
 * builds the list shown to the user, giving each game item a key, a display name, an icon and a
 * category taken from its tag bits. The UI classes below drive the set. A tile toggles its own key
 * on a left click. A right click switches a shared multi-select into sweep mode, where one press
 * fixes the target state and every tile the pointer passes over is set to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeakSentinel.Chinese
{
    // 自选黑名单：按预制体名（去掉 "(Clone)"）保存在配置目录，每次改动立即写回文件。
    internal static class ItemBlacklist
    {
        private const string FileName = "PeakSentinelEnhanceChinese.blacklist.txt";

        /// <summary>
        /// Holds keys already passed through KeyOf, so lookups and file lines use the same form.
        /// The ordinal comparer makes keys case-sensitive.
        /// </summary>
        private static readonly HashSet<string> Keys = new HashSet<string>(StringComparer.Ordinal);
        private static ConfigEntry<bool> _enabled;
        private static ManualLogSource _log;
        private static string _path;

        internal static bool Enabled
        {
            get { return _enabled != null && _enabled.Value; }
        }

        internal static void Apply(ManualLogSource log, ConfigEntry<bool> enabled)
        {
            _log = log;
            _enabled = enabled;
            _path = Path.Combine(Paths.ConfigPath, FileName);
            // Clearing first makes a second Apply reload the file rather than merge into the old
            // set. A missing or unreadable file leaves the set empty.
            Keys.Clear();
            try
            {
                if (File.Exists(_path))
                {
                    // Lines are trimmed; blank lines and lines starting with '#' are skipped.
                    foreach (string raw in File.ReadAllLines(_path, Encoding.UTF8))
                    {
                        string key = KeyOf(raw);
                        if (key.Length > 0 && !key.StartsWith("#", StringComparison.Ordinal)) Keys.Add(key);
                    }
                }
                log?.LogInfo("自选黑名单：已加载 " + Keys.Count + " 个物品。");
            }
            catch (Exception exception)
            {
                log?.LogWarning("自选黑名单：读取失败：" + exception.Message);
            }
        }

        internal static bool Contains(string name)
        {
            // Null or empty names are never listed. Other names are normalised first, so
            // "Foo(Clone)" and "Foo" hit the same entry.
            return !string.IsNullOrEmpty(name) && Keys.Contains(KeyOf(name));
        }

        internal static void Set(string key, bool listed)
        {
            // changed is false when the key is already in the wanted state, so repeated calls do
            // no file write. Apply must have set _path first; otherwise the write fails and is
            // only logged.
            bool changed = listed ? Keys.Add(KeyOf(key)) : Keys.Remove(KeyOf(key));
            if (!changed) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                // Replaces the file with the full set, sorted ordinally, as UTF-8 without a byte
                // order mark. The in-memory set keeps the change even if this write fails.
                File.WriteAllLines(_path, Keys.OrderBy(value => value, StringComparer.Ordinal), new UTF8Encoding(false));
            }
            catch (Exception exception)
            {
                _log?.LogWarning("自选黑名单：保存失败：" + exception.Message);
            }
        }

        // 游戏里的显示名（与 ItemNames 的解析相同），解析不到时就是键本身。
        internal static string DisplayName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string key = KeyOf(name);
            return ItemNames.Resolve(key) ?? key;
        }

        /// <summary>
        /// Each item of the game's item database once, in the database's order.
        /// </summary>
        internal static List<BlacklistItem> Items
        {
            get
            {
                var items = new List<BlacklistItem>();
                var seen = new HashSet<string>(StringComparer.Ordinal);
                // Before the game's item database exists, the result is an empty list, not null.
                if (ItemDatabase.Instance == null || ItemDatabase.Instance.itemLookup == null) return items;
                foreach (Item item in ItemDatabase.Instance.itemLookup.Values)
                {
                    // seen is keyed by KeyOf, so entries whose names differ only by "(Clone)" or
                    // outer spaces produce one tile, the first one met.
                    if (item == null || !seen.Add(KeyOf(item.name))) continue;
                    // 62 masks the bits 2 to 32 defined in BlacklistCategory. Tags 7 keep 6 (Food
                    // | Consumable), while tags 1 or 64 give 0, which becomes Other.
                    var category = (BlacklistCategory)((int)item.itemTags & 62);
                    items.Add(new BlacklistItem(KeyOf(item.name), DisplayName(item.name), item.UIData == null ? null : item.UIData.icon,
                        category == 0 ? BlacklistCategory.Other : category));
                }
                return items;
            }
        }

        /// <summary>
        /// Removes every "(Clone)" occurrence, not only a trailing one, then trims. A null name
        /// throws.
        /// </summary>
        private static string KeyOf(string name)
        {
            return name.Replace("(Clone)", string.Empty).Trim();
        }
    }

    /// <summary>
    /// Each value is a single bit matching the tag mask in Items. Other (64) lies outside that mask
    /// and is assigned only when no masked bit is set.
    /// </summary>
    [Flags]
    internal enum BlacklistCategory
    {
        Food = 2,
        Consumable = 4,
        Equipment = 8,
        Deployable = 16,
        Mystical = 32,
        Other = 64
    }

    internal sealed class BlacklistItem
    {
        internal BlacklistItem(string key, string name, Texture icon, BlacklistCategory category)
        {
            Key = key;
            Name = name;
            Icon = icon;
            Category = category;
        }

        internal string Key { get; }
        internal string Name { get; }
        internal Texture Icon { get; }
        internal BlacklistCategory Category { get; }
    }

    // 标记物品页已加过黑名单行。
    internal sealed class BlacklistPageMarker : MonoBehaviour
    {
    }

    // 点到暗色背景本身（不是面板）时关闭。
    internal sealed class BlacklistOverlay : MonoBehaviour, IPointerClickHandler
    {
        internal Action Close;

        public void OnPointerClick(PointerEventData eventData)
        {
            // rawPointerPress is the object under the pointer when the press began, so a click
            // that started on the panel or any of its children does not close the overlay.
            if (eventData != null && eventData.rawPointerPress == gameObject) Close?.Invoke();
        }
    }

    // 多选：右键物品开始；按下物品时定下这一笔的状态（与该物品相反），按住划过的物品都设成它。
    internal sealed class BlacklistMultiSelect : MonoBehaviour
    {
        private ScrollRect _scroll;
        private GameObject _row;
        private TMP_Text _label;
        /// <summary>
        /// True from a left press on a tile until release; Enter only changes tiles while it is
        /// set.
        /// </summary>
        private bool _pressed;
        private bool _state;
        /// <summary>
        /// Counts tiles actually changed since Begin, across all strokes.
        /// </summary>
        private int _changed;

        internal bool Active { get; private set; }

        internal void Initialize(ScrollRect scroll, GameObject row, TMP_Text label)
        {
            _scroll = scroll;
            _row = row;
            _label = label;
        }

        internal void Begin()
        {
            Active = true;
            _changed = 0;
            _row.SetActive(true);
            // The list must not scroll while the pointer sweeps over the tiles.
            _scroll.enabled = false;
            UpdateLabel();
        }

        internal void End()
        {
            Active = false;
            _pressed = false;
            _row.SetActive(false);
            // Clearing _pressed here stops a stroke still held when multi-select ends from
            // carrying into the next session.
            _scroll.enabled = true;
        }

        internal void Press(BlacklistTileInteraction tile)
        {
            _pressed = true;
            // The pressed tile decides the stroke. For example, pressing a listed tile sets _state
            // to false, so that tile and every tile swept afterwards are unlisted.
            _state = !tile.Listed;
            Apply(tile);
        }

        internal void Enter(BlacklistTileInteraction tile)
        {
            if (_pressed) Apply(tile);
        }

        internal void Release()
        {
            _pressed = false;
        }

        private void Apply(BlacklistTileInteraction tile)
        {
            // Tiles already in _state are skipped, so no file write happens for them and the
            // counter counts only real changes. Sweeping listed A, unlisted B and listed C with
            // _state false changes A and C and shows 2.
            if (tile.Listed == _state) return;
            tile.Set(_state);
            _changed++;
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            _label.text = Language.T("多选中：按住左键划过物品，已更改 " + _changed + " 个", "Multi-select: hold the left button over items; " + _changed + " changed");
        }
    }

    // 单击物品加入或移出黑名单；右键开始多选。
    internal sealed class BlacklistTileInteraction : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler
    {
        private BlacklistItem _item;
        private Outline _outline;
        private Image _background;
        private BlacklistMultiSelect _multiSelect;

        internal bool Listed
        {
            // Read from ItemBlacklist on every access rather than cached, so it reflects changes
            // made through any tile.
            get { return ItemBlacklist.Contains(_item.Key); }
        }

        internal void Init(BlacklistItem item, Outline outline, Image background, BlacklistMultiSelect multiSelect)
        {
            _item = item;
            _outline = outline;
            _background = background;
            _multiSelect = multiSelect;
            // Needs a Button on the same object. Button raises onClick only for the left button,
            // so a right click never toggles here. During multi-select the press handlers do the
            // work instead.
            GetComponent<Button>().onClick.AddListener(() =>
            {
                if (!_multiSelect.Active) Set(!Listed);
            });
        }

        internal void Set(bool listed)
        {
            ItemBlacklist.Set(_item.Key, listed);
            _outline.enabled = listed;
            // The outline and a warm tint mark a listed tile; white restores the unlisted look.
            _background.color = listed ? new Color(1f, 0.9f, 0.84f) : Color.white;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A right click only starts multi-select; it does nothing while a session is already
            // active.
            if (eventData.button == PointerEventData.InputButton.Right && !_multiSelect.Active) _multiSelect.Begin();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_multiSelect.Active && eventData.button == PointerEventData.InputButton.Left) _multiSelect.Press(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_multiSelect.Active) _multiSelect.Enter(this);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Any button release ends the current stroke while multi-select is active.
            if (_multiSelect.Active) _multiSelect.Release();
        }
    }
}
