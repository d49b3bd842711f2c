/*
 * Adds a custom item-blacklist UI to the mod's F6 items page without touching the blocking logic,
 * which ItemBlacklist.Apply sets up first. A Harmony postfix on the page constructor inserts a row
 * after the cheat-spawn-blocking checkbox. The row holds a config-bound toggle, a button and a
 * notice. The button builds a full-screen overlay on the same Canvas with a search box, category
 * buttons, a scrolling icon grid of ItemBlacklist.Items and a hidden multi-select bar. Font and
 * sprites are read by reflection from the page context's Ui object, and missing ones become null.
 * Every category click or search edit reruns RefreshTiles over the tile list built once per
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Chinese
{
    // 自选黑名单 UI：F6 物品页按钮 + 图标网格。装饰性接入（失败不影响刷新拦截）。
    internal static class ItemBlacklistUi
    {
        /// <summary>
        /// Fixed palette for the custom UI: the shown code uses Text for labels, Ink for the search
        /// caret, Notice for hints and Cheat for the outline of blacklisted tiles, while sprites
        /// come from the host UI.
        /// </summary>
        private static readonly Color Panel  = new Color(0.76f, 0.69f, 0.56f);
        private static readonly Color Card   = new Color(0.89f, 0.83f, 0.73f);
        private static readonly Color Text   = new Color(0.28f, 0.21f, 0.14f);
        private static readonly Color Ink    = new Color(0.36f, 0.25f, 0.15f);
        private static readonly Color Notice = new Color(0.45f, 0.37f, 0.27f);
        private static readonly Color Cheat  = new Color(0.62f, 0.10f, 0.07f);
        /// <summary>
        /// Set by Apply and read later by the postfix, click handlers and helpers; every use is
        /// null-conditional, so a call before Apply only loses the log line.
        /// </summary>
        private static ManualLogSource _log;

        internal static void Apply(Harmony harmony, Assembly mod,
                                   ManualLogSource log, ConfigEntry<bool> enabled)
        {
            _log = log;
            // Runs outside the try, so the blacklist itself is set up even if the page type or
            // constructor cannot be found or patching throws.
            ItemBlacklist.Apply(log, enabled);
            try
            {
                var page = mod.GetType("PeakSentinel.Ui.Pages.ItemsPage");
                // Picks the first constructor of any visibility with exactly three parameters; the
                // postfix below depends on that arity and on argument positions, not on parameter
                // names.
                var ctor = page?.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(candidate => candidate.GetParameters().Length == 3);
                if (ctor == null)
                {
                    log?.LogWarning("自选黑名单：找不到 ItemsPage 构造，按钮未接入。");
                    return;
                }

                // The postfix is resolved by name as a private static method; Harmony passes the
                // constructor arguments through the positional names __0..__2.
                harmony.Patch(ctor, postfix: new HarmonyMethod(typeof(ItemBlacklistUi)
                    .GetMethod(nameof(ItemsPagePostfix), BindingFlags.Static | BindingFlags.NonPublic)));
                log?.LogInfo("自选黑名单：已接入（F6 物品页按钮 + 图标网格）。");
            }
            catch (Exception ex)
            {
                log?.LogWarning($"自选黑名单：接入失败：{ex.Message}");
            }
        }

        /// <summary>
        /// __0 is treated as the page context exposing Ui and Binder, and __1 as the page's root
        /// Transform; __2 is not read. Errors are caught and logged so a layout failure never
        /// breaks the page constructor.
        /// </summary>
        private static void ItemsPagePostfix(object __0, object __1, object __2)
        {
            Transform page;
            try
            {
                page = __1 as Transform;
                // The marker component makes the patch idempotent: if the constructor runs again
                // for the same Transform, the row is not added a second time.
                if (page == null || page.GetComponent<BlacklistPageMarker>() != null) return;
                page.gameObject.AddComponent<BlacklistPageMarker>();
                var context = __0;
                // Ui and Font are looked up by reflection; if either is missing, the value stays
                // null and labels are created with a null font rather than failing.
                var ui = context?.GetType().GetProperty("Ui", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(context);
                var font = ui?.GetType().GetProperty("Font", BindingFlags.Instance | BindingFlags.Public)?.GetValue(ui) as TMP_FontAsset;
                var buttonSprite = SpriteOf(ui, "ButtonIdle");

                // 找到「拦截作弊物品刷出」行（中文或英文同名项）并插在后面
                var checkboxLabel = page.GetComponentsInChildren<TMP_Text>(true)
                    .FirstOrDefault(text => text.text != null &&
                        (text.text.Contains("拦截作弊物品刷出") ||
                         text.text.IndexOf("Block cheat item spawns", StringComparison.OrdinalIgnoreCase) >= 0));
                var checkboxRow = checkboxLabel == null ? null : checkboxLabel.transform.parent;
                // Computed before the new row exists. Example: a checkbox row at sibling index 5
                // gives 7, skipping that row and the one after it. With no label and 10 children,
                // it gives 9, the slot before the last existing child.
                int insertAt = checkboxRow == null ? page.childCount - 1 : checkboxRow.GetSiblingIndex() + 2;
                var row = CreateRow(page, 38f);
                // After CreateRow appends the row, childCount - 1 is the row's own index, so the
                // clamp keeps any target within range.
                row.SetSiblingIndex(Mathf.Clamp(insertAt, 0, page.childCount - 1));
                // The toggle is created by the page's own Binder inside this row; it is moved to
                // index 0 so it sits left of the button and the notice, with a fixed 250x36 layout
                // size.
                var blacklistToggle = BindBlacklistEnabled(context, row, font);
                if (blacklistToggle != null)
                {
                    blacklistToggle.transform.SetSiblingIndex(0);
                    var toggleBox = blacklistToggle.gameObject.GetComponent<LayoutElement>()
                        ?? blacklistToggle.gameObject.AddComponent<LayoutElement>();
                    toggleBox.preferredWidth = 250f;
                    toggleBox.preferredHeight = 36f;
                }

                // The click handler captures the page context and Transform, so each click rereads
                // Ui, font and sprites from them.
                var button = CreateButton(row.transform, Language.T("自选黑名单物品拦截", "Custom item blacklist"), 360f, font, buttonSprite, () => Open(context, page));
                button.GetComponent<LayoutElement>().preferredWidth = 360f;
                var notice = CreateLabel(row.transform,
                    Language.T("不勾选作弊物品拦截刷出只拦截黑名单物品", "With cheat-spawn blocking off, only blacklisted items are blocked"),
                    14f, font, Notice);
                notice.alignment = TextAlignmentOptions.MidlineLeft;
                notice.textWrappingMode = TextWrappingModes.Normal;
                // flexibleWidth 1 lets the notice take the width left over by the 250 and 360
                // pixel items and wrap inside it.
                notice.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            }
            catch (Exception ex)
            {
                _log?.LogWarning($"自选黑名单：添加按钮失败：{ex.Message}");
            }
        }

        /// <summary>
        /// Builds the overlay under the Canvas that contains the page. If an overlay with the fixed
        /// name already exists as a direct child, Open reactivates it, brings it to the front and
        /// returns; both close paths destroy the overlay, so a fresh one is built after closing.
        /// </summary>
        private static void Open(object context, Transform page)
        {
            var canvas = page.GetComponentInParent<Canvas>();
            if (canvas == null) { _log?.LogWarning("自选黑名单：找不到 Sentinel Canvas。"); return; }
            var ui = context?.GetType().GetProperty("Ui", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(context);
            var font = ui?.GetType().GetProperty("Font", BindingFlags.Instance | BindingFlags.Public)?.GetValue(ui) as TMP_FontAsset;
            var panel = SpriteOf(ui, "Panel"); var card = SpriteOf(ui, "Card"); var buttonSprite = SpriteOf(ui, "ButtonIdle");

            var existing = canvas.transform.Cast<Transform>()
                .FirstOrDefault(child => child.name == "PeakSentinelBlacklistOverlay")?.gameObject;
            if (existing != null)
            {
                existing.SetActive(true);
                existing.transform.SetAsLastSibling();
                return;
            }

            // The overlay stretches over the whole canvas; its half-transparent black Image is a
            // raycast target, so clicks do not reach the page beneath while it is open.
            var overlay = new GameObject("PeakSentinelBlacklistOverlay", typeof(RectTransform), typeof(Image), typeof(BlacklistOverlay));
            overlay.transform.SetParent(canvas.transform, false);
            var overlayRect = (RectTransform)overlay.transform;
            overlayRect.anchorMin = Vector2.zero; overlayRect.anchorMax = Vector2.one;
            overlayRect.offsetMin = Vector2.zero; overlayRect.offsetMax = Vector2.zero;
            var overlayImage = overlay.GetComponent<Image>();
            overlayImage.color = new Color(0f, 0f, 0f, 0.55f); overlayImage.raycastTarget = true;
            // The 1160x840 panel is centred. Its vertical layout forces full width but not height,
            // so rows keep their preferred heights and the scroll area, with flexibleHeight 1,
            // takes the rest.
            var panelRect = NewRect("Panel", overlay.transform, new Vector2(1160f, 840f));
            panelRect.anchorMin = panelRect.anchorMax = new Vector2(0.5f, 0.5f);
            panelRect.anchoredPosition = Vector2.zero;
            var panelImage = panelRect.gameObject.AddComponent<Image>();
            panelImage.sprite = panel; panelImage.type = Image.Type.Sliced; panelImage.color = Color.white;
            var vertical = panelRect.gameObject.AddComponent<VerticalLayoutGroup>();
            vertical.padding = new RectOffset(18, 18, 14, 14); vertical.spacing = 8f;
            vertical.childControlWidth = true; vertical.childControlHeight = true;
            vertical.childForceExpandWidth = true; vertical.childForceExpandHeight = false;

            var header = CreateRow(panelRect, 38f);
            var heading = CreateLabel(header, Language.T("自选黑名单物品拦截", "Custom item blacklist"), 22f, font, Text);
            heading.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            CreateButton(header, Language.T("关闭", "Close"), 100f, font, buttonSprite, () => UnityEngine.Object.Destroy(overlay));
            var searchRow = CreateRow(panelRect, 38f);
            var search = CreateInput(searchRow, Language.T("搜索物品…", "Search items…"), font, card);
            search.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            var categoryRow = CreateRow(panelRect, 34f);

            // selected is shared by the category button closures and the search listener: -1 shows
            // only blacklisted items, 0 shows all, and any other value is a BlacklistCategory
            // flag.
            int selected = 0;
            var buttons = new List<(Button Button, int Value)>();
            var scrollRoot = NewRect("Scroll", panelRect, Vector2.zero);
            scrollRoot.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
            var scrollImage = scrollRoot.gameObject.AddComponent<Image>();
            scrollImage.sprite = card; scrollImage.type = Image.Type.Sliced; scrollImage.color = Color.white;
            var viewportRect = NewRect("Viewport", scrollRoot, Vector2.zero);
            viewportRect.anchorMin = Vector2.zero; viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = new Vector2(8f, 8f);
            // The 22 pixel right inset leaves room for the 14 pixel scrollbar placed 4 pixels from
            // the edge.
            viewportRect.offsetMax = new Vector2(-22f, -8f);
            viewportRect.gameObject.AddComponent<RectMask2D>();
            var content = NewRect("Content", viewportRect, Vector2.zero);
            // Content is anchored to the top with a top pivot, so as ContentSizeFitter grows its
            // height, it extends downward inside the viewport.
            content.anchorMin = new Vector2(0f, 1f); content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = Vector2.zero;
            content.offsetMax = Vector2.zero;
            // The flexible grid wraps cells to the width. Example: scroll width 1160 - 36 = 1124,
            // viewport 1124 - 30 = 1094, and (1094 - 8 + 6) / (140 + 6) rounds down to 7 columns.
            var grid = content.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(140f, 118f);
            grid.spacing = new Vector2(6f, 6f);
            grid.padding = new RectOffset(4, 4, 4, 4);
            grid.constraint = GridLayoutGroup.Constraint.Flexible;
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // 手绘滚动条：不触碰游戏的主界面资源。
            var bar = NewRect("Scrollbar", scrollRoot, new Vector2(14f, 0f));
            bar.anchorMin = new Vector2(1f, 0f); bar.anchorMax = new Vector2(1f, 1f);
            bar.pivot = new Vector2(1f, 0.5f);
            bar.anchoredPosition = new Vector2(-4f, 0f);
            bar.sizeDelta = new Vector2(14f, 0f);
            var barImage = bar.gameObject.AddComponent<Image>();
            barImage.sprite = SpriteOf(ui, "BarBackground") ?? card;
            barImage.type = Image.Type.Sliced;
            barImage.color = Color.white;
            var scrollbar = bar.gameObject.AddComponent<Scrollbar>();
            // BottomToTop matches the vertical ScrollRect; 0.25 is only a starting handle size
            // before the ScrollRect drives it.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            var handleRect = NewRect("Handle", bar, Vector2.zero);
            handleRect.anchorMin = Vector2.zero; handleRect.anchorMax = Vector2.one;
            handleRect.offsetMin = Vector2.zero; handleRect.offsetMax = Vector2.zero;
            var handleImage = handleRect.gameObject.AddComponent<Image>();
            handleImage.sprite = SpriteOf(ui, "BarHandle") ?? card;
            handleImage.type = Image.Type.Sliced;
            handleImage.color = Color.white;
            scrollbar.handleRect = handleRect;
            scrollbar.targetGraphic = handleImage;
            scrollbar.size = 0.25f;
            var barColors = scrollbar.colors;
            barColors.normalColor = Color.white;
            barColors.highlightedColor = new Color(1f, 0.95f, 0.85f, 1f);
            barColors.pressedColor = new Color(0.95f, 0.87f, 0.75f, 1f);
            scrollbar.colors = barColors;

            var scroll = scrollRoot.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewportRect; scroll.content = content;
            scroll.horizontal = false; scroll.vertical = true;
            scroll.verticalScrollbar = scrollbar;
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40f;

            // The bar is hidden until multi-select starts; BlacklistMultiSelect receives it with
            // the scroll view and label. It is created before the tiles, because each tile needs
            // the multiSelect instance.
            var manageRow = CreateRow(panelRect, 32f);
            manageRow.gameObject.SetActive(false);
            var selectionLabel = CreateLabel(manageRow, string.Empty, 14f, font, Notice);
            selectionLabel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            var multiSelect = overlay.AddComponent<BlacklistMultiSelect>();
            CreateButton(manageRow, Language.T("退出多选", "Exit multi-select"), 130f, font, buttonSprite, () => multiSelect.End());
            multiSelect.Initialize(scroll, manageRow.gameObject, selectionLabel);

            var tiles = new List<(BlacklistItem Item, GameObject Root, Image Background)>();
            foreach (var item in ItemBlacklist.Items)
            {
                var tile = new GameObject("Item", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Outline));
                tile.transform.SetParent(content, false);
                var tileImage = tile.GetComponent<Image>();
                tileImage.sprite = card; tileImage.type = Image.Type.Sliced; tileImage.color = Color.white;
                var outline = tile.GetComponent<Outline>();
                outline.effectColor = Cheat; outline.effectDistance = new Vector2(2f, 2f);
                // Tiles of items already on the blacklist start with the red outline;
                // BlacklistTileInteraction receives the outline and background to update them on
                // clicks.
                outline.enabled = ItemBlacklist.Contains(item.Key);
                var iconHost = NewRect("Icon", tile.transform, new Vector2(44f, 44f));
                var icon = iconHost.gameObject.AddComponent<RawImage>();
                icon.texture = item.Icon; icon.color = Color.white;
                var iconRect = icon.rectTransform;
                iconRect.anchorMin = iconRect.anchorMax = new Vector2(0.5f, 1f);
                iconRect.anchoredPosition = new Vector2(0f, -26f);
                var label = CreateLabel(tile.transform, item.Name, 13f, font, Text);
                label.alignment = TextAlignmentOptions.Center;
                label.textWrappingMode = TextWrappingModes.Normal;
                var labelRect = label.rectTransform;
                labelRect.anchorMin = new Vector2(0f, 0f); labelRect.anchorMax = new Vector2(1f, 0f);
                labelRect.pivot = new Vector2(0.5f, 0f);
                labelRect.anchoredPosition = new Vector2(0f, 6f);
                labelRect.sizeDelta = new Vector2(-6f, 40f);
                tile.GetComponent<Button>().targetGraphic = tileImage;
                tile.AddComponent<BlacklistTileInteraction>().Init(item, outline, tileImage, multiSelect);
                // Each tile is recorded with its item and background so RefreshTiles can show,
                // hide and tint it without searching the hierarchy.
                tiles.Add((item, tile, tileImage));
            }

            // Each option pairs a label with a filter value. The two entries -1 and 0 are the
            // special filters; the others are cast from BlacklistCategory.
            foreach (var option in new[]
            {
                (Language.T("黑名单", "Blacklist"), -1), (Language.T("全部", "All"), 0),
                (Language.T("食物", "Food"), (int)BlacklistCategory.Food),
                (Language.T("消耗品", "Consumable"), (int)BlacklistCategory.Consumable),
                (Language.T("装备", "Equipment"), (int)BlacklistCategory.Equipment),
                (Language.T("放置物", "Deployable"), (int)BlacklistCategory.Deployable),
                (Language.T("神秘", "Mystical"), (int)BlacklistCategory.Mystical),
                (Language.T("其他", "Other"), (int)BlacklistCategory.Other)
            })
            {
                // Copying the value into a per-iteration local gives each button's closure its own
                // filter value, while all of them write the shared selected.
                int value = option.Item2;
                var button = CreateButton(categoryRow, option.Item1, 90f, font, buttonSprite,
                    () => { selected = value; RefreshTiles(tiles, selected, search.text); });
                buttons.Add((button, value));
            }
            // Search edits keep the current category, and category clicks keep the current search
            // text, so both filters always combine.
            search.onValueChanged.AddListener(_ => RefreshTiles(tiles, selected, search.text));
            // The initial pass uses category 0 and an empty query, so every tile is shown, and
            // blacklisted tiles are tinted.
            RefreshTiles(tiles, selected, string.Empty);
            // BlacklistOverlay gets the same destroy action as the Close button.
            overlay.GetComponent<BlacklistOverlay>().Close = () => UnityEngine.Object.Destroy(overlay);
            overlay.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Shows a tile only when it passes both filters, and retints every tile, hidden or not,
        /// from the current blacklist. A category value matches when the item's Category shares any
        /// bit with it, so an item with several flags appears under each of them.
        /// </summary>
        private static void RefreshTiles(List<(BlacklistItem Item, GameObject Root, Image Background)> tiles,
                                         int category, string query)
        {
            // A null query is treated as empty, and surrounding spaces are trimmed; an empty
            // result disables the search filter.
            string search = (query ?? string.Empty).Trim();
            foreach (var (item, root, background) in tiles)
            {
                bool categoryMatches = category == -1
                    ? ItemBlacklist.Contains(item.Key)
                    : category == 0 || ((int)item.Category & category) != 0;
                // Case-insensitive substring match on either the display name or the key.
                bool searchMatches = search.Length == 0 ||
                    item.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    item.Key.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
                root.SetActive(categoryMatches && searchMatches);
                background.color = ItemBlacklist.Contains(item.Key)
                    ? new Color(1f, 0.9f, 0.84f) : Color.white;
            }
        }

        // 通过页面的 Binder 创建与配置项绑定的开关。
        private static Toggle BindBlacklistEnabled(object context, Transform parent, TMP_FontAsset font)
        {
            try
            {
                var binder = context?.GetType().GetProperty("Binder", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(context);
                var method = binder?.GetType().GetMethod("Bind", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(Transform), typeof(string), typeof(ConfigEntry<bool>) }, null);
                return method?.Invoke(binder, new object[]
                {
                    parent, Language.T("开启物品黑名单拦截", "Enable item blacklist"), ChinesePlugin.ItemBlacklistEnabled
                }) as Toggle;
            }
            catch (Exception ex)
            {
                _log?.LogWarning($"物品黑名单开关：创建失败：{ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds a single-line TMP input with its text and placeholder inside an inset TextArea.
        /// Both labels ignore raycasts, so clicks land on the box Image, which is the input's
        /// target graphic.
        /// </summary>
        private static TMP_InputField CreateInput(Transform parent, string placeholder, TMP_FontAsset font, Sprite card)
        {
            var box = new GameObject("Search", typeof(RectTransform), typeof(Image), typeof(TMP_InputField));
            box.transform.SetParent(parent, false);
            var image = box.GetComponent<Image>();
            image.sprite = card; image.type = Image.Type.Sliced; image.color = Color.white;
            var input = box.GetComponent<TMP_InputField>();
            box.AddComponent<LayoutElement>().preferredHeight = 36f;
            var area = NewRect("TextArea", box.transform, Vector2.zero);
            area.anchorMin = Vector2.zero; area.anchorMax = Vector2.one;
            area.offsetMin = new Vector2(10f, 2f);
            area.offsetMax = new Vector2(-10f, -2f);
            var text = CreateLabel(area, string.Empty, 18f, font, Text);
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.raycastTarget = false;
            var placeholderText = CreateLabel(area, placeholder, 18f, font, Notice);
            placeholderText.alignment = TextAlignmentOptions.MidlineLeft;
            placeholderText.raycastTarget = false;
            input.textViewport = area;
            input.textComponent = text; input.placeholder = placeholderText;
            input.fontAsset = font;
            input.lineType = TMP_InputField.LineType.SingleLine;
            input.targetGraphic = image;
            input.caretColor = Ink; input.customCaretColor = true;
            return input;
        }

        /// <summary>
        /// Builds a sliced-sprite button whose 36 pixel height and given width are set through
        /// LayoutElement for the parent layout group. The tint colours multiply the white base, and
        /// the label fills the button with a 6x2 pixel inset.
        /// </summary>
        private static Button CreateButton(Transform parent, string label, float width,
                                           TMP_FontAsset font, Sprite sprite, Action onClick)
        {
            var host = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
            host.transform.SetParent(parent, false);
            var image = host.GetComponent<Image>();
            image.sprite = sprite; image.type = Image.Type.Sliced; image.color = Color.white;
            var button = host.GetComponent<Button>();
            button.targetGraphic = image;
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, 0.95f, 0.85f, 1f);
            colors.pressedColor = new Color(0.95f, 0.87f, 0.75f, 1f);
            button.colors = colors;
            button.onClick.AddListener(() => onClick());
            var layout = host.GetComponent<LayoutElement>();
            layout.preferredWidth = width; layout.preferredHeight = 36f;
            var text = CreateLabel(host.transform, label, 18f, font, Text);
            text.alignment = TextAlignmentOptions.Center;
            var rect = text.rectTransform;
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(6f, 2f); rect.offsetMax = new Vector2(-6f, -2f);
            return button;
        }

        /// <summary>
        /// Labels never take raycasts, so text on buttons and tiles does not block clicks meant for
        /// its parent.
        /// </summary>
        private static TextMeshProUGUI CreateLabel(Transform parent, string text, float size,
                                                   TMP_FontAsset font, Color color)
        {
            var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            label.transform.SetParent(parent, false);
            var value = label.GetComponent<TextMeshProUGUI>();
            value.font = font; value.fontSize = size; value.color = color; value.text = text;
            value.raycastTarget = false;
            return value;
        }

        /// <summary>
        /// Creates a horizontal row whose children keep their preferred widths; only children with
        /// flexibleWidth take the leftover space. The row's height reaches the parent vertical
        /// layout through its LayoutElement.
        /// </summary>
        private static RectTransform CreateRow(Transform parent, float height)
        {
            var row = new GameObject("Row", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            row.transform.SetParent(parent, false);
            var layout = row.GetComponent<HorizontalLayoutGroup>();
            layout.spacing = 8f; layout.childAlignment = TextAnchor.MiddleLeft;
            layout.childControlWidth = true; layout.childControlHeight = true;
            layout.childForceExpandWidth = false; layout.childForceExpandHeight = false;
            row.GetComponent<LayoutElement>().preferredHeight = height;
            return (RectTransform)row.transform;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the local values, so sizeDelta applies in
        /// the parent's space.
        /// </summary>
        private static RectTransform NewRect(string name, Transform parent, Vector2 size)
        {
            var value = new GameObject(name, typeof(RectTransform));
            value.transform.SetParent(parent, false);
            var rect = (RectTransform)value.transform;
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// Reads Ui.Sprites.&lt;name&gt; by reflection; a missing property, wrong type or exception
        /// yields null. Only the scrollbar sprites fall back to the card sprite.
        /// </summary>
        private static Sprite SpriteOf(object ui, string name)
        {
            try
            {
                var sprites = ui?.GetType().GetProperty("Sprites", BindingFlags.Instance | BindingFlags.Public)?.GetValue(ui);
                return sprites?.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(sprites) as Sprite;
            }
            catch (Exception)
            {
                // 贴图缺失只会影响视觉。
                return null;
            }
        }
    }
}
