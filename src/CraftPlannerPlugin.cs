/*
 * Runs as a BepInEx plugin that binds four config entries, sets the UI language, creates the
 * planner UI and applies the assembly's Harmony patches in Awake. Each frame, Update toggles the
 * UI on the configured key and ticks it while it is open. Each GUI pass, OnGUI prewarms the UI
 * while it is closed and then draws it. OnDestroy closes the UI and removes this plugin's patches.
 * The static Instance, Log and config fields let other classes reach them.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CraftPlanner;

[BepInPlugin(Guid, "Craft Planner", Version)]
public class CraftPlannerPlugin : BaseUnityPlugin
{
    public const string Guid = "ralveto.craftplanner";
    public const string Version = "0.1.0";

    internal static CraftPlannerPlugin Instance;
    internal static BepInEx.Logging.ManualLogSource Log;

    internal static ConfigEntry<KeyCode> ToggleKey;
    internal static ConfigEntry<float> ScanRadius;
    internal static ConfigEntry<bool> DecomposeProcessing;
    internal static ConfigEntry<string> UiLanguage;

    private PlannerUI _ui;
    private Harmony _harmony;

    private void Awake()
    {
        Instance = this;
        Log = Logger;

        ToggleKey = Config.Bind("General", "ToggleKey", KeyCode.F6,
            "Key that opens/closes the craft planner window.");
        ScanRadius = Config.Bind("General", "ScanRadius", 40f,
            "Radius in meters used when counting materials in nearby containers.");
        DecomposeProcessing = Config.Bind("General", "DecomposeProcessing", true,
            "Show smelted bars and milled goods as their source material (ore, barley).");
        UiLanguage = Config.Bind("General", "UiLanguage", "auto",
            new ConfigDescription("UI language: auto (follow the game), en or ru.",
                new AcceptableValueList<string>("auto", "en", "ru")));

        // Refresh reads UiLanguage, so it has to run after the Bind above; if it ran earlier it
        // would see a null entry and treat the setting as "auto".
        Strings.Refresh();

        _ui = new PlannerUI();

        _harmony = new Harmony(Guid);
        // PatchAll with no arguments applies every [HarmonyPatch] class in this assembly,
        // including the camera and inventory patches nested in CameraPatches.
        _harmony.PatchAll();

        Logger.LogInfo($"Craft Planner v{Version} loaded. Toggle with {ToggleKey.Value}");
    }

    private void Update()
    {
        if (_ui == null) return;

        // The key is ignored while the game menu or a text field is showing, so typing the key
        // into a text box does not open or close the window.
        if (Input.GetKeyDown(ToggleKey.Value) && !Menu.IsVisible() && !TextInput.IsVisible())
        {
            _ui.Toggle();
        }

        if (_ui.IsOpen)
        {
            _ui.Tick();
        }
    }

    private void OnGUI()
    {
        if (_ui == null) return;

        if (!_ui.IsOpen) _ui.Prewarm();
        _ui.Draw();
    }

    private void OnDestroy()
    {
        // _ui is set to null after closing, so any later Update or OnGUI call returns early at its
        // null check.
        _ui?.Close();
        _ui = null;

        // UnpatchAll(Guid) removes only patches registered under this Guid, leaving other mods'
        // patches in place.
        _harmony?.UnpatchAll(Guid);
        _harmony = null;
    }
}
