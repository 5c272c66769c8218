// Does the host's part: BepInEx loads the plugin, Aerolt makes its menu, and each line read from
// standard input is shown as menu text, drawn as an ESP label and sent as a chat message.
using System;
using System.IO;
using Aerolt.API;
using Aerolt.Managers;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;

Paths.ConfigPath = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");

var plugin = new GameObject("BepInEx_Manager").AddComponent<AeroltZhCN.Plugin>();

var root = new GameObject("AeroltMenu");
AeroltAPI.SharedUIBase = new UIBase { RootObject = root };
var label = new GameObject("Label");
label.transform.SetParent(root.transform);
var text = label.AddComponent<Text>();
text.font = new UnityEngine.Font("Arial");

string line;
while ((line = Console.ReadLine()) != null)
{
    text.text = line;
    EspHelper.DrawEspLabel(default, default, default, line, line);
    Chat.AddMessage(line);
    Console.WriteLine("text: " + text.text + " [font: " + text.font.name + "]");
    Console.WriteLine("esp:  " + EspHelper.LastText);
    Console.WriteLine("chat: " + Chat.Messages[Chat.Messages.Count - 1]);
}

UnityEngine.Object.Destroy(plugin);
