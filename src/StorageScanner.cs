/*
 * Adds up item stacks by shared item name across the local player's inventory and every Container
 * within radius meters of the player. With no local player, an empty dictionary is returned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CraftPlanner;

public static class StorageScanner
{
    public static Dictionary<string, int> Scan(float radius)
    {
        var result = new Dictionary<string, int>();

        var player = Player.m_localPlayer;
        if (player == null) return result;

        Accumulate(player.GetInventory(), result);

        var center = player.transform.position;
        // Squared distances are compared, so no square root is taken. For radius 40 the limit is
        // 1600, so a chest 30 m away (900) is counted.
        float sqrRadius = radius * radius;

        Container[] containers = Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
        foreach (var container in containers)
        {
            // A destroyed Unity object compares equal to null, and this check skips it.
            if (container == null) continue;
            if ((container.transform.position - center).sqrMagnitude > sqrRadius) continue;
            Accumulate(container.GetInventory(), result);
        }

        return result;
    }

    private static void Accumulate(Inventory inventory, Dictionary<string, int> result)
    {
        if (inventory == null) return;

        foreach (var item in inventory.GetAllItems())
        {
            if (item == null || item.m_shared == null) continue;
            string name = item.m_shared.m_name;
            if (string.IsNullOrEmpty(name)) continue;

            // For a new name, TryGetValue leaves current at 0. A stack of 20 stores 20, and a
            // later stack of 5 makes it 25.
            result.TryGetValue(name, out int current);
            result[name] = current + item.m_stack;
        }
    }
}
