/*
 * Adds Chinese fallback fonts to a TMP font asset: the game swapper's simplified Chinese font and
 * a dynamic font built from an installed OS font. A font counts as done only once the swapper font
 * is attached, so Ensure keeps retrying until then. The OS font is built at most once, whether or
 * not it succeeds, and then reused. Failures leave the existing fallback table as it is.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PeakSentinel.Chinese
{
    /// <summary>
    ///     给字体资源接中文回退。
    ///     优先接游戏 FontFallbackSwapper.simplifiedChineseFont；
    ///     另外尝试用系统里的中文字体建一个动态字体作为回退。
    /// </summary>
    internal static class FontFallback
    {
        /// <summary>
        /// Point size used when sampling glyphs for the dynamic OS font.
        /// </summary>
        private const int SystemSamplingSize = 48;

        /// <summary>
        /// Names are tried in order, and the first one the OS has is used.
        /// </summary>
        private static readonly string[] SystemFamilies =
        {
            "Microsoft YaHei",
            "微软雅黑",
            "Microsoft YaHei UI",
            "SimHei",
            "Noto Sans CJK SC",
            "Source Han Sans SC",
            "Noto Sans SC",
            "PingFang SC",
            "Arial Unicode MS"
        };

        /// <summary>
        /// Fonts that already have the swapper font attached. A font without it is not added here, so
        /// the next call tries again.
        /// </summary>
        private static readonly HashSet<TMP_FontAsset> Prepared = new HashSet<TMP_FontAsset>();

        /// <summary>
        /// Stays null when the OS font could not be built or could not render the sample
        /// characters.
        /// </summary>
        private static TMP_FontAsset _system;
        /// <summary>
        /// Set before the attempt, so a failure or exception is never retried.
        /// </summary>
        private static bool _systemTried;

        internal static void Ensure(TMP_FontAsset font)
        {
            if (font == null || Prepared.Contains(font))
                return;

            try
            {
                var swapperInstance = FontFallbackSwapper.instance;
                // Either source may be missing; Add ignores a null fallback.
                var swapper = swapperInstance != null ? swapperInstance.simplifiedChineseFont : null;
                var system = SystemChinese();

                if (swapper == null && system == null)
                    return;

                Add(font, swapper);
                Add(font, system);
                // Marked as prepared only with the swapper font attached: the game may create the
                // swapper after this font is first seen.
                if (swapper != null)
                    Prepared.Add(font);
            }
            catch (Exception)
            {
                // 失败就维持原回退表，下次再试。
            }
        }

        private static void Add(TMP_FontAsset font, TMP_FontAsset fallback)
        {
            // A font is never added as its own fallback.
            if (fallback == null || fallback == font)
                return;

            var table = font.fallbackFontAssetTable;

            if (table == null)
            {
                table = new List<TMP_FontAsset>();
                font.fallbackFontAssetTable = table;
            }

            // The Contains check keeps repeated Ensure calls from stacking duplicate entries.
            if (!table.Contains(fallback))
                table.Add(fallback);
        }

        private static TMP_FontAsset SystemChinese()
        {
            if (_systemTried)
                return _system;

            _systemTried = true;

            var osFont = Font.CreateDynamicFontFromOSFont(SystemFamilies, SystemSamplingSize);

            if (osFont == null)
                return null;

            var asset = TMP_FontAsset.CreateFontAsset(osFont);

            // The asset is kept only if four sample Han characters can all be added; any missing
            // character rejects it.
            if (asset == null || !asset.TryAddCharacters("中文测试", out var missing, false) || !string.IsNullOrEmpty(missing))
                return null;

            _system = asset;
            return asset;
        }
    }
}
