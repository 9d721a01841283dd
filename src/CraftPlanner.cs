/*
 * Indexes every enabled item recipe and build piece of the running ObjectDB into a cached
 * GameData, then lets a window expand a chosen entry into a tree of materials and compare the leaf
 * totals against counts found in storage. GameData.Get builds the index once per ObjectDB
 * instance. Materials.Build reads that index to recurse through recipes, and falls back to a
 * lazily built smelter map for items that have no recipe. PlannerUI drives the flow: opening
 * refreshes the index and the stored counts, and picking an entry or changing amount or quality
 * rebuilds the tree and its totals. Drawing colors each leaf by whether the stored count covers
 * it, and the cursor state saved on open is restored on close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace CraftPlanner
{
    // ---------------------------------------------------------------------
    //  Data access
    //
    //  Everything is read off ObjectDB (items + recipes) and the build
    //  piece list at the moment the planner opens, so recipes added by
    //  other mods are picked up automatically.
    //
    //      ObjectDB.m_recipes                       – all item recipes
    //      ObjectDB.m_buildPieces (private)         – build menu pieces
    //      Recipe.m_enabled / m_resources / m_item / m_amount /
    //      m_craftingStation / m_minStationLevel    – item recipe data
    //      Piece.m_resources                        – build menu data
    //      Piece.Requirement.m_resItem / GetAmount() – material + qty at a
    //                                                 given craft quality
    //      ItemDrop.ItemData.SharedData.m_name / m_maxQuality
    //      Smelter.m_conversion                     – ore -> metal etc.
    // ---------------------------------------------------------------------

    public sealed class RecipeEntry
    {
        /// <summary>
        /// Key is the raw item or piece name. ByKey, the material tree, the totals and the stored
        /// counts are all keyed by it.
        /// </summary>
        public string Key;                    // $item_coal
        public string Display;                // localized
        public string Station;                // localized station name, nullable
        /// <summary>
        /// Minimum station level taken from the recipe, 0 for pieces. It is only printed when it is
        /// above 1.
        /// </summary>
        public int StationLevel;
        public bool IsPiece;
        /// <summary>
        /// Build clamps this to at least 1 from the recipe's m_amount, and pieces keep 1, so Expand
        /// can divide by it.
        /// </summary>
        public int OutputAmount = 1;          // items per craft

        /// <summary>
        /// Exactly one of Recipe and Piece is set, and IsPiece says which.
        /// </summary>
        public Recipe Recipe;                 // null for pieces
        public Piece Piece;                   // null for item recipes

        /// <summary>
        /// Reads the requirement array from whichever of Piece or Recipe IsPiece selects.
        /// </summary>
        public Piece.Requirement[] Resources =>
            IsPiece ? Piece.m_resources : Recipe.m_resources;

        /// <summary>
        /// Filled by BuildSearchIndex. For example, display "Coal", key "$item_coal" and no station
        /// give "coal item coal".
        /// </summary>
        public string SearchIndex = string.Empty;   // lower-cased name + key
    }

    /// <summary>
    /// One snapshot of names, recipes and pieces taken from a single ObjectDB, plus a smelter map
    /// built on demand.
    /// </summary>
    public sealed class GameData
    {
        /// <summary>
        /// The cache is tied to the ObjectDB object itself, so a different instance forces a full
        /// rebuild.
        /// </summary>
        static GameData _cached;
        static ObjectDB _cachedDb;

        /// <summary>
        /// The first item recipe per key wins. A piece is added only when no recipe already uses
        /// its name.
        /// </summary>
        public readonly Dictionary<string, RecipeEntry> ByKey = new Dictionary<string, RecipeEntry>();
        /// <summary>
        /// Localized names of every ItemDrop in m_items, first occurrence per name, including items
        /// with no recipe.
        /// </summary>
        public readonly Dictionary<string, string> DisplayNames = new Dictionary<string, string>();
        /// <summary>
        /// Holds every entry, including duplicate recipes for one key that ByKey skips, sorted by
        /// display name.
        /// </summary>
        public readonly List<RecipeEntry> All = new List<RecipeEntry>();

        /// <summary>
        /// Returns null while no ObjectDB exists. Otherwise it returns the cached index, or
        /// rebuilds it when ObjectDB.instance is a different object.
        /// </summary>
        public static GameData Get()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null) return null;

            if (_cached != null && _cachedDb == db) return _cached;

            _cachedDb = db;
            _cached = Build(db);
            return _cached;
        }

        /// <summary>
        /// Returns "?" for an empty key. Otherwise it uses the prebuilt name, and localizes on
        /// demand for names missing from DisplayNames, such as piece names.
        /// </summary>
        public string DisplayOf(string key)
        {
            if (string.IsNullOrEmpty(key)) return "?";

            string name;
            if (DisplayNames.TryGetValue(key, out name)) return name;

            return Loc(key);
        }

        /// <summary>
        /// Returns the input unchanged when it is null or empty, when Localization is missing, or
        /// when Localize throws.
        /// </summary>
        public static string Loc(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;

            try
            {
                Localization l = Localization.instance;
                if (l != null) return l.Localize(s);
            }
            catch
            {
                // fall through to the raw key below
            }

            return s;
        }

        /// <summary>
        /// The order matters. Item names are filled first so DisplayOf finds them for the entries
        /// below, and recipes are added before pieces so a recipe owns a shared key.
        /// </summary>
        static GameData Build(ObjectDB odb)
        {
            GameData data = new GameData();

            // ---- Every item in the database -------------------------------
            // Include things with no recipe at all so they are still
            // named properly.
            if (odb.m_items != null)
            {
                foreach (GameObject go in odb.m_items)
                {
                    if (go == null) continue;

                    ItemDrop drop = go.GetComponent<ItemDrop>();
                    if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;

                    string key = drop.m_itemData.m_shared.m_name;
                    // Duplicate names are skipped, so the first prefab carrying a name decides its
                    // display text.
                    if (string.IsNullOrEmpty(key) || data.DisplayNames.ContainsKey(key)) continue;

                    data.DisplayNames[key] = Loc(key);
                }
            }

            // ---- Item recipes ---------------------------------------------
            if (odb.m_recipes != null)
            {
                foreach (Recipe recipe in odb.m_recipes)
                {
                    // Disabled recipes and recipes without materials never reach the index, so
                    // their items expand as raw leaves or through the smelter map.
                    if (recipe == null || !recipe.m_enabled) continue;
                    if (recipe.m_resources == null || recipe.m_resources.Length == 0) continue;

                    ItemDrop output = recipe.m_item;
                    if (output == null || output.m_itemData == null || output.m_itemData.m_shared == null) continue;

                    string key = output.m_itemData.m_shared.m_name;
                    if (string.IsNullOrEmpty(key)) continue;

                    RecipeEntry entry = new RecipeEntry
                    {
                        Key = key,
                        Display = data.DisplayOf(key),
                        Station = recipe.m_craftingStation != null ? Loc(recipe.m_craftingStation.m_name) : null,
                        StationLevel = recipe.m_minStationLevel,
                        OutputAmount = Mathf.Max(1, recipe.m_amount),
                        IsPiece = false,
                        Recipe = recipe
                    };

                    entry.SearchIndex = BuildSearchIndex(data, key, entry.Station);
                    data.All.Add(entry);

                    // Later recipes for the same output stay in All and in the list, but expansion
                    // always uses the first one.
                    if (!data.ByKey.ContainsKey(key))
                    {
                        data.ByKey[key] = entry;
                    }
                }
            }

            // ---- Build menu pieces ----------------------------------------
            List<Piece> pieces = GetBuildPieces(odb);
            if (pieces != null)
            {
                foreach (Piece piece in pieces)
                {
                    if (piece == null) continue;
                    if (piece.m_resources == null || piece.m_resources.Length == 0) continue;
                    if (string.IsNullOrEmpty(piece.m_name)) continue;

                    string key = piece.m_name;
                    // A piece whose name is already a recipe key is dropped completely, not only
                    // from ByKey.
                    if (data.ByKey.ContainsKey(key)) continue;

                    RecipeEntry entry = new RecipeEntry
                    {
                        Key = key,
                        Display = data.DisplayOf(key),
                        Station = null,
                        StationLevel = 0,
                        OutputAmount = 1,
                        IsPiece = true,
                        Piece = piece
                    };

                    entry.SearchIndex = BuildSearchIndex(data, key, null);
                    data.All.Add(entry);
                    data.ByKey[key] = entry;
                }
            }

            // Sorting by the localized name under the current culture fixes the list order shown
            // in the window.
            data.All.Sort((a, b) => string.Compare(a.Display, b.Display, StringComparison.CurrentCultureIgnoreCase));

            if (CraftPlannerPlugin.Log != null)
            {
                CraftPlannerPlugin.Log.LogInfo("Indexed " + data.All.Count + " recipes/pieces");
            }

            return data;
        }

        /// <summary>
        /// Joins display name, key and station into one lower-cased string that ApplyFilter
        /// searches with a substring match.
        /// </summary>
        static string BuildSearchIndex(GameData data, string key, string station)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string display = data.DisplayOf(key);
            if (!string.IsNullOrEmpty(display)) sb.Append(display);

            // The key is made readable for searching, so "$item_coal" is appended as "item coal".
            sb.Append(' ').Append(key.TrimStart('$').Replace('_', ' '));

            if (!string.IsNullOrEmpty(station)) sb.Append(' ').Append(station);

            return sb.ToString().ToLowerInvariant();
        }

        // Resolved once per session.
        static AccessTools.FieldRef<ObjectDB, List<Piece>> _buildPiecesRef;
        /// <summary>
        /// This flag is set before the lookup runs, so a failed lookup is not retried;
        /// _buildPiecesRef then stays null and the object scan is used.
        /// </summary>
        static bool _buildPiecesResolved;

        /// <summary>
        /// Tries the private m_buildPieces list first, then a scan of loaded Piece objects, and
        /// returns null if both throw. Build skips pieces on null.
        /// </summary>
        static List<Piece> GetBuildPieces(ObjectDB odb)
        {
            if (!_buildPiecesResolved)
            {
                _buildPiecesResolved = true;

                try
                {
                    // FieldRefAccess resolves the private field by name and throws when it does
                    // not exist, which leaves the reference null.
                    _buildPiecesRef = AccessTools.FieldRefAccess<ObjectDB, List<Piece>>("m_buildPieces");
                }
                catch (Exception)
                {
                    _buildPiecesRef = null;
                }
            }

            // Private field -> all buildable pieces as one list.
            if (_buildPiecesRef != null)
            {
                try
                {
                    // Returns the list object the field holds. Build only reads it.
                    return _buildPiecesRef(odb);
                }
                catch (Exception)
                {
                    // fall through to the object scan below
                }
            }

            // Fallback if the field ever gets renamed: whichever Piece
            // objects are currently loaded.
            try
            {
                List<Piece> found = new List<Piece>();

                // FindObjectsOfTypeAll also returns inactive objects and assets such as prefabs.
                // The filter below matches the checks Build applies to pieces.
                foreach (Piece piece in Resources.FindObjectsOfTypeAll<Piece>())
                {
                    if (piece == null || piece.m_resources == null || piece.m_resources.Length == 0) continue;
                    if (string.IsNullOrEmpty(piece.m_name)) continue;
                    found.Add(piece);
                }

                return found;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Items created by smelters / kilns etc. ("ore -> metal", ...).
        // Recipes never reference these, so the material tree uses this
        // map to decompose them into their inputs.
        Dictionary<string, string> _processing;

        /// <summary>
        /// Built on first access and kept for the life of this GameData.
        /// </summary>
        public Dictionary<string, string> Processing
        {
            get
            {
                if (_processing == null) BuildProcessing();
                return _processing;
            }
        }

        /// <summary>
        /// Maps output item name to input item name across every Smelter conversion on the
        /// ZNetScene prefabs. If ZNetScene is not ready at first access the map stays empty,
        /// because _processing is no longer null.
        /// </summary>
        void BuildProcessing()
        {
            _processing = new Dictionary<string, string>();

            ZNetScene scene = ZNetScene.instance;
            if (scene == null || scene.m_prefabs == null) return;

            HashSet<string> ambiguous = new HashSet<string>();

            foreach (GameObject go in scene.m_prefabs)
            {
                if (go == null) continue;

                Smelter smelter = go.GetComponent<Smelter>();
                if (smelter == null || smelter.m_conversion == null) continue;

                foreach (Smelter.ItemConversion c in smelter.m_conversion)
                {
                    if (c == null || c.m_from == null || c.m_to == null) continue;
                    if (c.m_from.m_itemData == null || c.m_from.m_itemData.m_shared == null) continue;
                    if (c.m_to.m_itemData == null || c.m_to.m_itemData.m_shared == null) continue;

                    string from = c.m_from.m_itemData.m_shared.m_name;
                    string to = c.m_to.m_itemData.m_shared.m_name;
                    // Conversions that turn an item into itself are skipped, since following them
                    // would point an item back at itself.
                    if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to) || from == to) continue;

                    string existing;
                    // The same pair listed by several smelters is harmless. A different input
                    // marks the output ambiguous, and the first mapping stays only until the
                    // removal below.
                    if (_processing.TryGetValue(to, out existing))
                    {
                        if (existing != from) ambiguous.Add(to);
                    }
                    else
                    {
                        _processing[to] = from;
                    }
                }
            }

            // If the same output comes from two different inputs leave it
            // out rather than guess wrong.
            foreach (string key in ambiguous) _processing.Remove(key);
        }
    }

    // ---------------------------------------------------------------------
    //  Recursively expanded material tree
    // ---------------------------------------------------------------------

    public sealed class MatNode
    {
        public string Key;
        public string Display;
        /// <summary>
        /// The total quantity needed at this point in the tree, already multiplied by the parent's
        /// number of runs.
        /// </summary>
        public int Amount;
        public string Note;               // "build", "craft", station, "smelted", or null
        /// <summary>
        /// Any node without children counts as raw. That includes items with no recipe and no
        /// smelter source, and nodes cut off by depth, by a cycle or by a non-positive amount.
        /// </summary>
        public bool IsRaw => Children.Count == 0;

        public readonly List<MatNode> Children = new List<MatNode>();
    }

    /// <summary>
    /// Turns one target into a tree of MatNodes and sums its leaves into a shopping list.
    /// </summary>
    public static class Materials
    {
        /// <summary>
        /// Nodes reached at this depth are left unexpanded and show up as raw.
        /// </summary>
        const int MaxDepth = 16;          // guards against self-referencing chains

        /// <summary>
        /// Returns null while GameData cannot be built. The quality only affects the top recipe.
        /// </summary>
        public static MatNode Build(string key, int amount, int quality)
        {
            GameData data = GameData.Get();
            if (data == null) return null;

            // Holds the keys on the current chain of ancestors, not every key visited, so an item
            // can appear in several branches.
            HashSet<string> path = new HashSet<string>();

            return Expand(key, amount, quality, data, path, 0);
        }

        /// <summary>
        /// Returns an empty map for a null root, so callers never get null.
        /// </summary>
        public static Dictionary<string, int> Totals(MatNode root)
        {
            Dictionary<string, int> totals = new Dictionary<string, int>();
            if (root == null) return totals;

            Collect(root, totals);

            return totals;
        }

        /// <summary>
        /// Adds up leaves by key. For example, two branches that each end in 4 of the same wood
        /// give a total of 8.
        /// </summary>
        static void Collect(MatNode node, Dictionary<string, int> totals)
        {
            if (node.IsRaw)
            {
                int cur;
                totals.TryGetValue(node.Key, out cur);
                totals[node.Key] = cur + node.Amount;
                return;
            }

            foreach (MatNode child in node.Children) Collect(child, totals);
        }

        /// <summary>
        /// Expands through the first recipe for the key if there is one, otherwise through the
        /// smelter map when that option is on, otherwise leaves a plain leaf.
        /// </summary>
        static MatNode Expand(string key, int amount, int quality, GameData data, HashSet<string> path, int depth)
        {
            MatNode node = new MatNode
            {
                Key = key,
                Display = data.DisplayOf(key),
                Amount = amount
            };

            // Zero or negative amounts stay as leaves with no children.
            if (amount <= 0) return node;
            // A key already on the path would recurse forever, so it stops here as a leaf.
            if (depth >= MaxDepth || path.Contains(key)) return node;

            RecipeEntry recipe;
            if (data.ByKey.TryGetValue(key, out recipe))
            {
                Piece.Requirement[] reqs = recipe.Resources;
                if (reqs == null || reqs.Length == 0) return node;

                // How many crafts (or building sessions) does this need?
                int output = Math.Max(1, recipe.OutputAmount);
                // Ceiling division over the recipe output. For 5 wanted with 2 per craft, (5 + 2 -
                // 1) / 2 = 3 runs, and every material is multiplied by 3.
                int runs = (amount + output - 1) / output;

                // Pieces get "build". Recipes get their station name, with " lvl N" only when the
                // level is above 1, or "craft" when they need no station.
                node.Note = recipe.IsPiece
                    ? "build"
                    : (recipe.Station != null
                        ? recipe.Station + (recipe.StationLevel > 1 ? " lvl " + recipe.StationLevel : string.Empty)
                        : "craft");

                // The key is added before recursing and removed after, so only true ancestors
                // block expansion.
                path.Add(key);

                foreach (Piece.Requirement req in reqs)
                {
                    if (req == null || req.m_resItem == null) continue;
                    if (req.m_resItem.m_itemData == null || req.m_resItem.m_itemData.m_shared == null) continue;

                    // GetAmount gives the per-craft quantity at the given quality. Zero means the
                    // material is not needed at that level.
                    int qty = req.GetAmount(quality);
                    if (qty <= 0) continue;

                    string itemKey = req.m_resItem.m_itemData.m_shared.m_name;
                    // The selected quality applies to this recipe only: the materials are crafted at
                    // quality 1, so sub-recipes are evaluated with GetAmount(1).
                    MatNode child = Expand(itemKey, qty * runs, 1, data, path, depth + 1);

                    // Children keep the order of the recipe's requirements.
                    node.Children.Add(child);
                }

                // Removing the key lets sibling branches expand the same item again.
                path.Remove(key);

                return node;
            }

            // No crafting recipe for this item at all – if it comes out of a
            // smelter/kiln, decompose through that node instead.
            if (CraftPlannerPlugin.DecomposeProcessing != null && CraftPlannerPlugin.DecomposeProcessing.Value)
            {
                string source;
                // The smelted source becomes the single child, and the current node gets no note
                // of its own.
                if (data.Processing.TryGetValue(key, out source))
                {
                    path.Add(key);

                    // The amount is passed unchanged, so one input is counted per output produced.
                    MatNode smelt = Expand(source, amount, quality, data, path, depth + 1);
                    smelt.Note = "smelted";
                    node.Children.Add(smelt);

                    path.Remove(key);
                }
            }

            return node;
        }
    }

    // ---------------------------------------------------------------------
    //  Planner window (IMGUI)
    // ---------------------------------------------------------------------

    internal sealed class PlannerUI
    {
        /// <summary>
        /// A fixed ID so GUILayout.Window treats this as the same window on every frame.
        /// </summary>
        const int WindowId = 202047470;

        /// <summary>
        /// ColorOk and ColorMissing mark whether stored counts cover a need, ColorRaw marks leaf
        /// rows, and ColorNote marks the bracketed notes.
        /// </summary>
        static readonly Color ColorOk = new Color(0.62f, 0.95f, 0.62f);
        static readonly Color ColorMissing = new Color(1f, 0.78f, 0.42f);
        static readonly Color ColorRaw = new Color(0.8f, 0.88f, 1f);
        static readonly Color ColorNote = new Color(0.62f, 0.62f, 0.62f);

        /// <summary>
        /// Starting position and size. GUILayout.Window updates this each frame when the window is
        /// dragged.
        /// </summary>
        Rect _rect = new Rect(90f, 70f, 880f, 600f);
        string _search = string.Empty;
        /// <summary>
        /// The entries from _data.All that match _search, in All's sorted order.
        /// </summary>
        readonly List<RecipeEntry> _filtered = new List<RecipeEntry>();
        RecipeEntry _selected;
        Vector2 _listScroll;
        Vector2 _detailScroll;

        GameData _data;
        MatNode _tree;
        /// <summary>
        /// _quality ranges from 1 to _maxQuality. Select resets it, while _target is kept across
        /// selections.
        /// </summary>
        int _quality = 1;
        int _maxQuality = 1;
        int _target = 1;
        /// <summary>
        /// _totals holds the amount needed per raw item key, and _have holds the stored count per
        /// item key.
        /// </summary>
        Dictionary<string, int> _totals = new Dictionary<string, int>();
        Dictionary<string, int> _have = new Dictionary<string, int>();

        /// <summary>
        /// The cursor state from before opening, restored by Close.
        /// </summary>
        bool _prevCursorVisible;
        CursorLockMode _prevCursorLock;
        /// <summary>
        /// Makes sure only the first drawing error is logged for this window object.
        /// </summary>
        bool _errorLogged;

        GUIStyle _title;
        GUIStyle _section;
        GUIStyle _node;
        GUIStyle _dim;

        public bool IsOpen { get; private set; }
        /// <summary>
        /// A static copy of IsOpen for code that has no reference to this instance.
        /// </summary>
        public static bool Visible { get; private set; }

        /// <summary>
        /// Switches between the open and closed state.
        /// </summary>
        public void Toggle()
        {
            if (IsOpen) Close(); else Open();
        }

        /// <summary>
        /// Saves the cursor state before forcing it visible and unlocked, then indexes the data and
        /// scans storage, timing both.
        /// </summary>
        public void Open()
        {
            if (IsOpen) return;

            Strings.Refresh();

            _prevCursorVisible = Cursor.visible;
            _prevCursorLock = Cursor.lockState;

            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            IsOpen = true;
            Visible = true;

            Stopwatch sw = Stopwatch.StartNew();
            RefreshData();
            Rescan();

            if (CraftPlannerPlugin.Log != null)
            {
                CraftPlannerPlugin.Log.LogInfo("Planner opened in " + sw.ElapsedMilliseconds + " ms");
            }
        }

        /// <summary>
        /// Puts the cursor back to its state from before Open.
        /// </summary>
        public void Close()
        {
            if (!IsOpen) return;

            IsOpen = false;
            Visible = false;

            Cursor.visible = _prevCursorVisible;
            Cursor.lockState = _prevCursorLock;
        }

        // Keeps the cursor visible and unlocked while the planner is open.
        public void Tick()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Refreshes the index, then the filter and selection, then the tree, in that order because
        /// each step reads the one before.
        /// </summary>
        void RefreshData()
        {
            try
            {
                _data = GameData.Get();
            }
            catch (Exception e)
            {
                // On failure _data stays null, and DrawWindow retries every frame while a local
                // player exists.
                CraftPlannerPlugin.Log.LogError("Failed to index game data: " + e);
                _data = null;
            }

            ApplyFilter();

            if (_selected != null)
            {
                RecipeEntry update;
                // Looks the selection up again by key so it points into the current index, and
                // clears it when the key is gone.
                _selected = _data != null && _data.ByKey.TryGetValue(_selected.Key, out update) ? update : null;
            }

            Rebuild();
        }

        /// <summary>
        /// Fills _filtered with the entries whose search string contains the trimmed query,
        /// ignoring case. An empty query keeps every entry.
        /// </summary>
        void ApplyFilter()
        {
            _filtered.Clear();

            if (_data == null) return;

            string needle = (_search ?? string.Empty).Trim();
            if (needle.Length == 0)
            {
                _filtered.AddRange(_data.All);
                return;
            }

            foreach (RecipeEntry entry in _data.All)
            {
                if (string.IsNullOrEmpty(entry.SearchIndex)) continue;
                if (entry.SearchIndex.IndexOf(needle, StringComparison.OrdinalIgnoreCase) < 0) continue;

                _filtered.Add(entry);
            }
        }

        /// <summary>
        /// Resets quality and scroll for the new entry and rebuilds. The target amount stays as it
        /// was.
        /// </summary>
        void Select(RecipeEntry entry)
        {
            _selected = entry;
            _quality = 1;
            _maxQuality = MaxQuality(entry);
            _detailScroll = Vector2.zero;

            Rebuild();
        }

        /// <summary>
        /// Pieces and entries without item data allow only quality 1. Other items use their
        /// m_maxQuality, clamped to at least 1.
        /// </summary>
        static int MaxQuality(RecipeEntry entry)
        {
            if (entry == null || entry.IsPiece) return 1;
            if (entry.Recipe == null || entry.Recipe.m_item == null) return 1;

            ItemDrop.ItemData.SharedData shared = entry.Recipe.m_item.m_itemData == null
                ? null
                : entry.Recipe.m_item.m_itemData.m_shared;

            return shared != null ? Mathf.Max(1, shared.m_maxQuality) : 1;
        }

        /// <summary>
        /// With nothing selected or no data, it clears the tree and sets an empty totals map so
        /// DrawTotals shows its empty message.
        /// </summary>
        void Rebuild()
        {
            if (_selected == null || _data == null)
            {
                _tree = null;
                _totals = new Dictionary<string, int>();
                return;
            }

            // The target is clamped to at least 1, so a tree is never built for zero.
            _tree = Materials.Build(_selected.Key, Mathf.Max(1, _target), _quality);
            _totals = Materials.Totals(_tree);
        }

        /// <summary>
        /// Leaves _have empty when there is no local player. Otherwise it replaces it with a fresh
        /// scan.
        /// </summary>
        void Rescan()
        {
            if (Player.m_localPlayer == null)
            {
                _have = new Dictionary<string, int>();
                return;
            }

            // The configured radius is raised to at least 1 before scanning.
            _have = StorageScanner.Scan(Mathf.Max(1f, CraftPlannerPlugin.ScanRadius.Value));
        }

        /// <summary>
        /// Draws nothing while closed. Any exception while drawing closes the window instead of
        /// repeating every frame.
        /// </summary>
        public void Draw()
        {
            if (!IsOpen) return;

            try
            {
                InitStyles();
                // The window's returned rect is kept so that moves made by dragging persist.
                _rect = GUILayout.Window(WindowId, _rect, DrawWindow, Strings.T("Title") + "  v" + CraftPlannerPlugin.Version);
            }
            catch (Exception e)
            {
                if (!_errorLogged)
                {
                    _errorLogged = true;
                    CraftPlannerPlugin.Log.LogError("Planner UI error: " + e);
                }

                Close();
            }
        }

        // Builds the GUI styles ahead of the first planner frame.
        public void Prewarm()
        {
            try
            {
                InitStyles();
            }
            catch (Exception)
            {
                // cosmetic only
            }
        }

        /// <summary>
        /// Lays out the list and the details side by side, then makes the top strip draggable.
        /// </summary>
        void DrawWindow(int id)
        {
            // Retries indexing when the window was opened before game data existed.
            if (_data == null && Player.m_localPlayer != null)
            {
                RefreshData();
            }

            GUILayout.BeginHorizontal();

            DrawList();

            GUILayout.Space(8f);

            DrawDetails();

            GUILayout.EndHorizontal();

            // Drag handle along the title bar
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
        }

        /// <summary>
        /// The left column with the search field, a scrollable list of filtered entries and a
        /// footer with the entry count.
        /// </summary>
        void DrawList()
        {
            GUILayout.BeginVertical(GUILayout.Width(300f));

            GUILayout.Label(Strings.T("Search"), _dim);

            string search = GUILayout.TextField(_search ?? string.Empty, GUILayout.Height(22f));
            // The filter is only recomputed when the text actually changes.
            if (search != _search)
            {
                _search = search;
                ApplyFilter();
            }

            GUILayout.Space(6f);

            _listScroll = GUILayout.BeginScrollView(_listScroll, false, false, GUILayout.ExpandHeight(true));

            if (_data == null)
            {
                GUILayout.Label(Strings.T("LoadWorld"), _node);
            }
            else
            {
                foreach (RecipeEntry entry in _filtered)
                {
                    // The selection is matched by key rather than by reference, so it still shows
                    // after the index is rebuilt.
                    bool selected = _selected != null && _selected.Key == entry.Key;

                    Color oldBg = GUI.backgroundColor;
                    if (selected) GUI.backgroundColor = new Color(0.42f, 0.62f, 0.42f);

                    if (GUILayout.Button(entry.Display, GUILayout.Height(22f)))
                    {
                        Select(entry);
                    }

                    // The background color is restored after each button so the highlight does not
                    // spread to later rows.
                    GUI.backgroundColor = oldBg;
                }

                if (_filtered.Count == 0)
                {
                    GUILayout.Label(Strings.T("NothingFound"), _dim);
                }
            }

            GUILayout.EndScrollView();

            GUILayout.Label(Strings.T("Close") + "  •  " + _filtered.Count + " " + Strings.T("Entries"), _dim);

            GUILayout.EndVertical();
        }

        /// <summary>
        /// The right column with the header of the selected entry, the target and quality pickers,
        /// the material tree and the totals.
        /// </summary>
        void DrawDetails()
        {
            GUILayout.BeginVertical();

            _detailScroll = GUILayout.BeginScrollView(_detailScroll, false, false, GUILayout.ExpandHeight(true));

            if (_selected == null)
            {
                GUILayout.Label(Strings.T("Pick"), _node);
            }
            else
            {
                GUILayout.Label(_selected.Display, _title);

                if (!string.IsNullOrEmpty(_selected.Station))
                {
                    GUILayout.Label(Strings.T("Station") + " " + _selected.Station +
                        (_selected.StationLevel > 1 ? "  lvl " + _selected.StationLevel : string.Empty), _dim);
                }

                if (!_selected.IsPiece && _selected.OutputAmount > 1)
                {
                    GUILayout.Label(Strings.Format("Output", _selected.OutputAmount), _dim);
                }

                // Target amount
                GUILayout.BeginHorizontal();
                GUILayout.Label(Strings.T("Target"), _dim, GUILayout.Width(64f));

                // Each AmountButton call may change _target and rebuild, and the later calls then
                // see the updated value.
                _target = AmountButton(1, _target);
                _target = AmountButton(5, _target);
                _target = AmountButton(10, _target);
                _target = AmountButton(25, _target);

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                // Quality
                if (_maxQuality > 1)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(Strings.T("Quality"), _dim, GUILayout.Width(64f));

                    for (int q = 1; q <= _maxQuality; q++)
                    {
                        Color oldBg = GUI.backgroundColor;
                        if (q == _quality) GUI.backgroundColor = new Color(0.42f, 0.62f, 0.42f);

                        // Clicking the quality already selected does nothing, which avoids a
                        // needless rebuild.
                        if (GUILayout.Button(q.ToString(), GUILayout.Width(28f)) && q != _quality)
                        {
                            _quality = q;
                            Rebuild();
                        }

                        GUI.backgroundColor = oldBg;
                    }

                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }

                GUILayout.Space(6f);

                GUILayout.Label(Strings.T("Ingredients"), _section);

                if (_tree != null)
                {
                    DrawNode(_tree, 0);
                }

                GUILayout.Space(10f);

                GUILayout.BeginHorizontal();
                GUILayout.Label(Strings.T("Raw"), _section);
                GUILayout.FlexibleSpace();
                // Rescanning only refreshes the stored counts. The tree and the totals stay as
                // they are.
                if (GUILayout.Button(Strings.T("Rescan"), GUILayout.Width(170f))) Rescan();
                GUILayout.EndHorizontal();

                DrawTotals();
            }

            GUILayout.EndScrollView();

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Draws one target button, highlighted when it matches the current amount. A click stores
        /// the value and rebuilds, and the value is returned so the caller's assignment stays in
        /// step.
        /// </summary>
        int AmountButton(int value, int current)
        {
            Color oldBg = GUI.backgroundColor;
            if (current == value) GUI.backgroundColor = new Color(0.42f, 0.62f, 0.42f);

            int clicked = GUILayout.Button("×" + value, GUILayout.Width(46f)) ? value : current;

            GUI.backgroundColor = oldBg;

            // The new amount is stored before Rebuild, so the tree is built for it.
            if (clicked != current) { _target = clicked; Rebuild(); }

            return clicked;
        }

        /// <summary>
        /// Draws one row per node, indented by depth, with its note and, for leaves, the stored
        /// count, then recurses into its children.
        /// </summary>
        void DrawNode(MatNode node, int depth)
        {
            GUILayout.BeginHorizontal();

            // Each tree level is indented by 18 pixels.
            GUILayout.Space(depth * 18f);

            if (node.IsRaw) GUI.color = ColorRaw; else GUI.color = Color.white;

            GUILayout.Label(node.Display + "  ×" + node.Amount, _node);

            if (!string.IsNullOrEmpty(node.Note))
            {
                GUI.color = ColorNote;
                GUILayout.Label("[" + NoteName(node.Note) + "]", _dim);
            }

            GUI.color = Color.white;

            if (node.IsRaw)
            {
                int have;
                _have.TryGetValue(node.Key, out have);

                // The leaf is green when storage holds at least this node's amount. This compares
                // one node, not the combined total.
                GUI.color = have >= node.Amount ? ColorOk : ColorMissing;
                GUILayout.Label(Strings.T("Have") + " " + have, _dim);
                GUI.color = Color.white;
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            foreach (MatNode child in node.Children)
            {
                DrawNode(child, depth + 1);
            }
        }

        /// <summary>
        /// Translates the three fixed notes and passes station names through unchanged.
        /// </summary>
        static string NoteName(string note)
        {
            if (note == "build") return Strings.T("Build");
            if (note == "craft") return Strings.T("Craft");
            if (note == "smelted") return Strings.T("Smelted");
            return note;
        }

        /// <summary>
        /// Lists each raw total as "have / need", sorted by display name and colored by whether
        /// storage covers it.
        /// </summary>
        void DrawTotals()
        {
            if (_totals == null || _totals.Count == 0)
            {
                GUILayout.Label(Strings.T("NoMaterials"), _dim);
                return;
            }

            List<string> keys = new List<string>(_totals.Keys);
            keys.Sort((a, b) => string.Compare(_data.DisplayOf(a), _data.DisplayOf(b), StringComparison.CurrentCultureIgnoreCase));

            foreach (string key in keys)
            {
                int need = _totals[key];
                int have;
                _have.TryGetValue(key, out have);

                GUI.color = have >= need ? ColorOk : ColorMissing;
                GUILayout.Label(_data.DisplayOf(key) + "   " + have + " / " + need, _node);
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// Builds the styles once, using _title as the flag that they exist. If it throws before
        /// _title is set, it runs again on the next call.
        /// </summary>
        void InitStyles()
        {
            if (_title != null) return;

            _title = new GUIStyle(GUI.skin.label) { fontSize = 19, fontStyle = FontStyle.Bold };
            _section = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold };
            _node = new GUIStyle(GUI.skin.label) { fontSize = 13 };
            _dim = new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.72f, 0.72f, 0.72f) } };
        }
    }
}
