using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftPlanner;
using UnityEngine;
using Xunit;

// The game's singletons and Harmony are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CraftPlanner.Tests;

/// <summary>
/// The plug-in as the loader and the engine join it: a world loaded (or none), the plug-in added to a
/// new game object, frames run and their drawn lines read.
/// </summary>
public sealed class Game : IDisposable
{
    public static readonly string SampleWorld = File.ReadAllText("world.json");
    static readonly string ConfigPath = Path.Combine("BepInEx", "config", CraftPlannerPlugin.Guid + ".cfg");

    readonly GameObject _host;

    public Game(string world = null, string config = null)
    {
        Menu.visible = false;
        TextInput.visible = false;
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, config ?? string.Empty);

        if (world != null) World.LoadJson(world); else World.Unload();

        _host = new GameObject("plug-in");
        _host.AddComponent<CraftPlannerPlugin>();
    }

    public List<string> Frame() => Engine.Frame();

    /// <summary>Presses the toggle key, F6, for one frame.</summary>
    public List<string> Key()
    {
        Engine.KeyDown(KeyCode.F6);
        return Frame();
    }

    public List<string> Click(string label)
    {
        Engine.Click(label);
        return Frame();
    }

    public List<string> Type(string text)
    {
        Engine.Type(text);
        return Frame();
    }

    /// <summary>Opens the window and selects the entry showing this name.</summary>
    public List<string> Open(string select = null)
    {
        List<string> lines = Key();
        return select == null ? lines : Click(select);
    }

    /// <summary>The list's entries: the lines between the search field and the entry count.</summary>
    public static List<string> Entries(List<string> lines) =>
        lines.SkipWhile(l => !l.StartsWith("{")).Skip(1).TakeWhile(l => !l.StartsWith("F6 to close")).ToList();

    /// <summary>The lines from the ingredients' heading to the end of the window.</summary>
    public static List<string> Details(List<string> lines) => lines.SkipWhile(l => l != "Ingredients").ToList();

    public void Dispose()
    {
        UnityEngine.Object.Destroy(_host);
        File.Delete(ConfigPath);
    }
}
