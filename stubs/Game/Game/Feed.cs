// Stand-in for the game's join/leave feed and its font swapper, written for this project: not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class PlayerConnectionLog : MonoBehaviour
{
    public TextMeshProUGUI text;
    private List<string> currentLog = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddMessage(string s)
    {
        currentLog.Add(s);
        RebuildString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RebuildString()
    {
        text.text = string.Join("\n", currentLog);
    }
}

public class FontFallbackSwapper : MonoBehaviour
{
    public static FontFallbackSwapper instance;

    public TMP_FontAsset simplifiedChineseFont;

    private void Awake()
    {
        instance = this;
    }
}
