/*
 * Refresh sets IsRussian from the UiLanguage option. An explicit "ru" or "en", in any case,
 * decides the language directly. Any other value makes it read the game's selected language
 * instead. T picks the table that matches IsRussian when it is called, and Format fills the {0}
 * placeholder of the translated text. A changed option or game language takes effect only after
 * Refresh runs again.
 */
using System.Collections.Generic;

namespace CraftPlanner;

// UI strings in English and Russian, chosen by the game language or the
// UiLanguage option. Missing entries fall back to the key.
internal static class Strings
{
    /// <summary>
    /// Starts false, so T returns English until Refresh first sets it.
    /// </summary>
    public static bool IsRussian { get; private set; }

    public static void Refresh()
    {
        // If the config entry is not bound yet, it is treated as "auto".
        string pref = CraftPlannerPlugin.UiLanguage != null
            ? CraftPlannerPlugin.UiLanguage.Value : "auto";

        if (string.Equals(pref, "ru", System.StringComparison.OrdinalIgnoreCase))
        {
            IsRussian = true;
            return;
        }

        if (string.Equals(pref, "en", System.StringComparison.OrdinalIgnoreCase))
        {
            IsRussian = false;
            return;
        }

        // detected starts false, and the empty catch below swallows any exception from the game's
        // localization, so a failure or a missing Localization instance gives English.
        bool detected = false;
        try
        {
            var loc = Localization.instance;
            string lang = loc != null ? loc.GetSelectedLanguage() : null;
            // This is a substring test, so any selected language name that contains "Russian", in
            // any case, selects Russian.
            detected = !string.IsNullOrEmpty(lang)
                && lang.IndexOf("Russian", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch
        {
        }

        IsRussian = detected;
    }

    public static string T(string key)
    {
        var dict = IsRussian ? Ru : En;
        // The dictionaries use the default comparer, so lookups are case-sensitive: T("title")
        // returns "title" unchanged.
        return dict.TryGetValue(key, out var value) ? value : key;
    }

    /// <summary>
    /// Format("Output", 3) gives "Output: x3 per craft" in English and "Выход: x3 за крафт" in
    /// Russian.
    /// </summary>
    public static string Format(string key, object arg) => string.Format(T(key), arg);

    /// <summary>
    /// En and Ru hold the same nineteen keys, so switching language changes the text but never
    /// which keys resolve.
    /// </summary>
    private static readonly Dictionary<string, string> En = new Dictionary<string, string>
    {
        { "Title", "Craft Planner" },
        { "Search", "Search (ru/en)" },
        { "NothingFound", "Nothing found." },
        { "LoadWorld", "Load a world to use the planner." },
        { "Pick", "Pick an item or a building piece on the left." },
        { "Target", "Target:" },
        { "Quality", "Quality:" },
        { "Ingredients", "Ingredients" },
        { "Raw", "Needed raw materials" },
        { "Rescan", "Rescan containers" },
        { "Close", "F6 to close" },
        { "Entries", "entries" },
        { "Station", "Station:" },
        { "Output", "Output: x{0} per craft" },
        { "Have", "have" },
        { "NoMaterials", "No materials needed." },
        { "Build", "build" },
        { "Craft", "craft" },
        { "Smelted", "smelted" },
    };

    private static readonly Dictionary<string, string> Ru = new Dictionary<string, string>
    {
        { "Title", "Планировщик крафта" },
        { "Search", "Поиск (рус/англ)" },
        { "NothingFound", "Ничего не найдено." },
        { "LoadWorld", "Загрузи мир, чтобы пользоваться планировщиком." },
        { "Pick", "Выбери предмет или постройку слева." },
        { "Target", "Нужно:" },
        { "Quality", "Качество:" },
        { "Ingredients", "Состав" },
        { "Raw", "Нужно сырья" },
        { "Rescan", "Обновить сундуки" },
        { "Close", "F6 — закрыть" },
        { "Entries", "позиций" },
        { "Station", "Станция:" },
        { "Output", "Выход: x{0} за крафт" },
        { "Have", "есть" },
        { "NoMaterials", "Материалы не нужны." },
        { "Build", "постройка" },
        { "Craft", "крафт" },
        { "Smelted", "плавка" },
    };
}
