// The example host: it does the mod loader's and the engine's part for the plug-in, and no more.
// It loads the world file named on the command line (none: no world), adds the plug-in to a new
// game object, then runs one frame for each command read from standard input and prints what the
// window drew and a status line. At the end of input it destroys the plug-in's object.
using System;
using System.Globalization;
using CraftPlanner;
using UnityEngine;

if (args.Length > 0) World.Load(args[0]);

GameObject host = new GameObject("Craft Planner");
host.AddComponent<CraftPlannerPlugin>();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Trim().Split(' ', 2);
    string rest = parts.Length > 1 ? parts[1] : string.Empty;
    switch (parts[0])
    {
        case "key":
            Engine.KeyDown(Enum.Parse<KeyCode>(rest, true));
            break;
        case "type":
            Engine.Type(rest);
            break;
        case "click":
            Engine.Click(rest);
            break;
        case "move":
            float[] p = Array.ConvertAll(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries),
                v => float.Parse(v, CultureInfo.InvariantCulture));
            if (Player.m_localPlayer != null) Player.m_localPlayer.transform.position = new Vector3(p[0], p[1], p[2]);
            break;
        case "menu":
            Menu.visible = rest == "on";
            break;
        case "textinput":
            TextInput.visible = rest == "on";
            break;
        case "frame":
            break;
        default:
            Console.WriteLine("commands: key KEY, type [TEXT], click LABEL, move X Y Z, menu on|off, textinput on|off, frame");
            continue;
    }

    foreach (string drawn in Engine.Frame()) Console.WriteLine(drawn);

    GameCamera[] cameras = UnityEngine.Object.FindObjectsByType<GameCamera>(FindObjectsSortMode.None);
    Console.WriteLine("-- camera " + (cameras.Length > 0 ? cameras[0].transform.position.ToString() : "none") +
        "  inventory " + (InventoryGui.IsVisible() ? "shown" : "hidden") +
        "  cursor " + (Cursor.visible ? "visible" : "hidden") + " " + Cursor.lockState);
}

UnityEngine.Object.Destroy(host);
