using HarmonyLib;
using UnityEngine;

namespace CraftPlanner;

// While the planner window is open, the game camera stops updating and
// the game treats the inventory as visible.
internal static class CameraPatches
{
    [HarmonyPatch(typeof(GameCamera), "LateUpdate")]
    private static class GameCameraLateUpdatePatch
    {
        /// <summary>
        /// Returning false skips the game's LateUpdate, so the camera stays put while the planner
        /// is visible.
        /// </summary>
        private static bool Prefix() => !PlannerUI.Visible;
    }

    [HarmonyPatch(typeof(InventoryGui), "IsVisible")]
    private static class InventoryGuiVisiblePatch
    {
        private static void Postfix(ref bool __result)
        {
            // This only ever forces true. When the planner is hidden, the game's own result is
            // kept.
            if (PlannerUI.Visible) __result = true;
        }
    }
}
