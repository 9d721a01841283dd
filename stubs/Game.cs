// Stand-in for the game's own types: not the game, only the members that the plug-in calls, filled
// from a world file by World. Methods that Harmony patches are kept from being inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    internal List<Piece> m_buildPieces = new List<Piece>();
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;

        public class SharedData
        {
            public string m_name;
            public int m_maxQuality = 1;
        }
    }
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;

        /// <summary>The amount to craft at quality 1 or below; each level above costs the per-level amount.</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class Smelter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
}

public class Inventory
{
    internal readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Container : MonoBehaviour
{
    readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Localization
{
    public static Localization instance;

    readonly string m_language;
    readonly Dictionary<string, string> m_texts;

    public Localization(string language, Dictionary<string, string> texts)
    {
        m_language = language;
        m_texts = texts;
    }

    public string GetSelectedLanguage() => m_language;

    /// <summary>Replaces each $token that the texts hold; other tokens stay as they are.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$\w+", m => m_texts.TryGetValue(m.Value, out string word) ? word : m.Value);
}

public static class Menu
{
    /// <summary>Set by the host while the game menu is open.</summary>
    public static bool visible;

    public static bool IsVisible() => visible;
}

public static class TextInput
{
    /// <summary>Set by the host while a text input is open.</summary>
    public static bool visible;

    public static bool IsVisible() => visible;
}

public class InventoryGui : MonoBehaviour
{
    /// <summary>The inventory is never opened here, so the game's answer is false.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => false;
}

public class GameCamera : MonoBehaviour
{
    /// <summary>The camera follows the local player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (Player.m_localPlayer != null) transform.position = Player.m_localPlayer.transform.position;
    }
}
