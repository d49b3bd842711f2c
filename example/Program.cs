// The start: does BepInEx's part and no more. It boots the game stand-in, loads the host mod and then
// the plug-in through the Chainloader stand-in (the log prints as they load), and exits.
using System;
using System.IO;
using BepInEx.Bootstrap;

string root = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "BepInEx");
Chainloader.Initialize(root);
GameWorld.Boot();
Chainloader.Start(typeof(PeakSentinel.Plugin).Assembly, typeof(PeakSentinel.Chinese.ChinesePlugin).Assembly);
