// Stand-in for the game's world: reads a world file (JSON) into ObjectDB (items, recipes, the
// build piece list), ZNetScene (smelters), the local player and the containers with their
// holdings, the game camera, and Localization. Loading a world replaces the previous one's objects.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class World
{
    static readonly List<GameObject> s_objects = new List<GameObject>();

    public static void Load(string path) => LoadJson(File.ReadAllText(path));

    public static void LoadJson(string json)
    {
        Unload();
        using JsonDocument doc = JsonDocument.Parse(json);
        JsonElement root = doc.RootElement;

        Dictionary<string, string> texts = new Dictionary<string, string>();
        if (root.TryGetProperty("texts", out JsonElement words))
        {
            foreach (JsonProperty word in words.EnumerateObject()) texts[word.Name] = word.Value.GetString();
        }
        Localization.instance = new Localization(Text(root, "language") ?? "English", texts);

        ObjectDB db = ObjectDB.instance = Make<ObjectDB>("ObjectDB");
        ZNetScene scene = ZNetScene.instance = Make<ZNetScene>("ZNetScene");

        Dictionary<string, ItemDrop> items = new Dictionary<string, ItemDrop>();
        ItemDrop Item(string name)
        {
            if (!items.TryGetValue(name, out ItemDrop drop))
            {
                drop = items[name] = Make<ItemDrop>(name);
                drop.m_itemData.m_shared.m_name = name;
                db.m_items.Add(drop.gameObject);
            }
            return drop;
        }

        Piece.Requirement[] Requirements(JsonElement owner) => List(owner, "resources").Select(r => new Piece.Requirement
        {
            m_resItem = Item(Text(r, "item")),
            m_amount = Number(r, "amount", 1),
            m_amountPerLevel = Number(r, "perLevel", 1)
        }).ToArray();

        foreach (JsonElement e in List(root, "items")) Item(Text(e, "name")).m_itemData.m_shared.m_maxQuality = Number(e, "maxQuality", 1);

        Dictionary<string, CraftingStation> stations = new Dictionary<string, CraftingStation>();
        CraftingStation Station(string name)
        {
            if (name == null) return null;
            if (!stations.TryGetValue(name, out CraftingStation station))
            {
                station = stations[name] = Make<CraftingStation>(name);
                station.m_name = name;
            }
            return station;
        }

        foreach (JsonElement e in List(root, "recipes"))
        {
            db.m_recipes.Add(new Recipe
            {
                m_item = Item(Text(e, "item")),
                m_amount = Number(e, "amount", 1),
                m_craftingStation = Station(Text(e, "station")),
                m_minStationLevel = Number(e, "level", 1),
                m_enabled = !e.TryGetProperty("enabled", out JsonElement enabled) || enabled.GetBoolean(),
                m_resources = Requirements(e)
            });
        }

        foreach (JsonElement e in List(root, "pieces"))
        {
            Piece piece = Make<Piece>(Text(e, "name"));
            piece.m_name = Text(e, "name");
            piece.m_resources = Requirements(e);
            db.m_buildPieces.Add(piece);
        }

        foreach (JsonElement e in List(root, "smelters"))
        {
            Smelter smelter = Make<Smelter>("smelter");
            smelter.m_conversion = List(e, "conversions").Select(c => new Smelter.ItemConversion
            {
                m_from = Item(Text(c, "from")),
                m_to = Item(Text(c, "to"))
            }).ToList();
            scene.m_prefabs.Add(smelter.gameObject);
        }

        if (root.TryGetProperty("player", out JsonElement player))
        {
            Player.m_localPlayer = Make<Player>("player");
            Fill(Player.m_localPlayer, Player.m_localPlayer.GetInventory(), player, Item);
            // The game hides and locks the cursor while the player plays.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            Make<GameCamera>("camera").transform.position = Player.m_localPlayer.transform.position;
        }

        foreach (JsonElement e in List(root, "containers"))
        {
            Container container = Make<Container>("container");
            Fill(container, container.GetInventory(), e, Item);
        }
    }

    /// <summary>Destroys the world's objects: no world is there afterwards.</summary>
    public static void Unload()
    {
        foreach (GameObject old in s_objects) Object.Destroy(old);
        s_objects.Clear();
        ObjectDB.instance = null;
        ZNetScene.instance = null;
        Player.m_localPlayer = null;
        Localization.instance = null;
    }

    static void Fill(Component holder, Inventory inventory, JsonElement e, System.Func<string, ItemDrop> item)
    {
        float[] p = List(e, "position").Select(v => v.GetSingle()).ToArray();
        if (p.Length == 3) holder.transform.position = new Vector3(p[0], p[1], p[2]);

        foreach (JsonElement i in List(e, "items"))
        {
            inventory.m_inventory.Add(new ItemDrop.ItemData
            {
                m_shared = item(Text(i, "item")).m_itemData.m_shared,
                m_stack = Number(i, "stack", 1)
            });
        }
    }

    static T Make<T>(string name) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        s_objects.Add(go);
        return go.AddComponent<T>();
    }

    static IEnumerable<JsonElement> List(JsonElement e, string name) =>
        e.TryGetProperty(name, out JsonElement v) ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();

    static string Text(JsonElement e, string name) => e.TryGetProperty(name, out JsonElement v) ? v.GetString() : null;

    static int Number(JsonElement e, string name, int fallback) => e.TryGetProperty(name, out JsonElement v) ? v.GetInt32() : fallback;
}
