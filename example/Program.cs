// The host's part and no more: does for the plug-in what BepInEx does. It points BepInEx's paths at
// the folder given as the argument, adds Plugin to a GameObject (the engine stand-in calls Awake),
// passes a window focus change to it, and the log lines go to the console as they are written.
using System;
using BepInEx;
using UnityEngine;
using ZenraVo;

Paths.SetRoot(args.Length > 0 ? args[0] : "BepInEx");
var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Plugin>();
Host.Focus(false);
Host.Frame();
Host.Focus(true);
Console.WriteLine("Settings file: " + System.IO.Path.Combine(Paths.ConfigPath, Plugin.PLUGIN_GUID + ".cfg"));
