using System.Linq;

namespace PeakSentinel.Chinese
{
    // 原版哨兵的英文文本与译文：每行一个方法（见 Localizer.KeyOf）、它的第几个 ldstr、原文、译文。
    internal static class TranslationTable
    {
        private static readonly (string Key, int Index, string Original, string Replacement)[] Rows =
        {
        };

        internal static readonly string[] Keys = Rows.Select(row => row.Key).ToArray();
        internal static readonly int[] Indexes = Rows.Select(row => row.Index).ToArray();
        internal static readonly string[] Originals = Rows.Select(row => row.Original).ToArray();
        internal static readonly string[] Replacements = Rows.Select(row => row.Replacement).ToArray();
    }
}
