/*
 * Checks the plug-in inside a Game: its settings, from defaults or from config text, its Harmony
 * patches on GameCamera.LateUpdate and InventoryGui.IsVisible, present only while the Game lives,
 * its load message, and the toggle key with the cursor state it sets.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CraftPlanner.Tests;

public class PluginTests
{
    /// <summary>
    /// GetPatchInfo gives null for a method with no patches, so ?. and == true turn that into
    /// false.
    /// </summary>
    static bool Patched(System.Reflection.MethodBase method) =>
        Harmony.GetPatchInfo(method)?.Owners.Contains(CraftPlannerPlugin.Guid) == true;

    [Fact]
    public void LoaderStartsThePluginWhichBindsItsSettingsPatchesAndUnpatchesOnDestroy()
    {
        var gameCameraLateUpdate = AccessTools.Method(typeof(GameCamera), "LateUpdate");
        var inventoryIsVisible = AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.IsVisible));
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        // The log source writes to the console, so the load message is captured here; finally
        // restores the console even when an assertion fails.
        Console.SetOut(log);
        try
        {
            using (new Game(Game.SampleWorld))
            {
                Assert.Equal(KeyCode.F6, CraftPlannerPlugin.ToggleKey.Value);
                Assert.Equal(40f, CraftPlannerPlugin.ScanRadius.Value);
                Assert.True(CraftPlannerPlugin.DecomposeProcessing.Value);
                Assert.Equal("auto", CraftPlannerPlugin.UiLanguage.Value);
                Assert.True(Patched(gameCameraLateUpdate));
                Assert.True(Patched(inventoryIsVisible));
            }
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("[Info   : Craft Planner] Craft Planner v0.1.0 loaded. Toggle with F6", log.ToString());
        // Disposing the Game must remove both patches.
        Assert.False(Patched(gameCameraLateUpdate));
        Assert.False(Patched(inventoryIsVisible));

        // The comment line is skipped and DecomposeProcessing, absent, keeps its default true.
        using (new Game(Game.SampleWorld, "[General]\n# the file wins\nToggleKey = F7\nScanRadius = 12.5\nUiLanguage = ru\n"))
        {
            Assert.Equal(KeyCode.F7, CraftPlannerPlugin.ToggleKey.Value);
            Assert.Equal(12.5f, CraftPlannerPlugin.ScanRadius.Value);
            Assert.True(CraftPlannerPlugin.DecomposeProcessing.Value);
            Assert.Equal("ru", CraftPlannerPlugin.UiLanguage.Value);
        }
    }

    [Fact]
    public void ToggleKeyOpensAndClosesTheWindowUnlessTheMenuOrATextInputIsOpen()
    {
        using Game game = new Game(Game.SampleWorld);

        // Before the key nothing is drawn, and the world load has already hidden the cursor.
        Assert.Empty(game.Frame());
        Assert.False(Cursor.visible);

        Assert.Equal("Craft Planner  v0.1.0", game.Key().First());
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.NotEmpty(game.Frame());

        Assert.Empty(game.Key());
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // With the menu or a text input open the key is ignored and the window stays shut.
        Menu.visible = true;
        Assert.Empty(game.Key());
        Menu.visible = false;
        TextInput.visible = true;
        Assert.Empty(game.Key());
    }
}
