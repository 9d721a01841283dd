/*
 * Drives the craft planner's window through the Game helper and checks the lines it draws, one
 * behaviour per test: the target amount, the entry list and its search, the ingredient tree with
 * station, output, smelting and quality, holdings from the inventory and nearby containers, what
 * the open window does to the camera and inventory state, and the interface language. Each test
 * holds its Game in a using statement, so it is disposed when the test ends, before the next test
 * builds its own. Most tests start from Game.SampleWorld, a few from a small world given as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CraftPlanner.Tests;

public class PlannerTests
{
    [Fact]
    public void ChoosingATargetAmountRebuildsTheTreeAndTotalsForIt()
    {
        using Game game = new Game(Game.SampleWorld);
        game.Open("Bronze nails");

        // The expected figures fit 10 nails per craft (the Output line checked in a later test): 5
        // nails round up to one craft, so 1 Bronze and 2 Copper ore, which the 5 held cover.
        List<string> five = Game.Details(game.Click("×5"));
        Assert.Equal("Bronze nails  ×5  [Forge] #9E9E9E", five[1]);
        Assert.Equal("  Bronze  ×1  [Forge lvl 2] #9E9E9E", five[2]);
        Assert.Contains("Copper ore   5 / 2 #9EF29E", five);

        // 25 nails take 3 crafts, so 3 Bronze and 6 Copper ore; 5 held falls short of 6, and the
        // have/need line turns from #9EF29E to #FFC76B.
        List<string> back = Game.Details(game.Click("×25"));
        Assert.Equal("Bronze nails  ×25  [Forge] #9E9E9E", back[1]);
        Assert.Equal("  Bronze  ×3  [Forge lvl 2] #9E9E9E", back[2]);
        Assert.Contains("Copper ore   5 / 6 #FFC76B", back);

        // Choosing ×1 after ×25 shows the tree follows the latest choice and keeps no larger
        // total.
        Assert.Equal("Bronze nails  ×1  [Forge] #9E9E9E", Game.Details(game.Click("×1"))[1]);
    }
}

public class JobTests
{
    [Fact]
    public void ListHoldsEnabledRecipesAndPiecesSortedByNameOnceAWorldIsThere()
    {
        using Game game = new Game();
        // The window opened before any world exists shows this hint; the world loaded afterwards
        // must appear on the next frame without reopening.
        Assert.Contains("Load a world to use the planner.", game.Open());

        // The disabled axe recipe must stay out, and $zinc is both a recipe and a piece yet must
        // give a single entry.
        World.LoadJson(@"{ ""texts"": { ""$zinc"": ""Zinc bar"", ""$hammer"": ""hammer"", ""$axe"": ""Axe"", ""$wall"": ""Wall"" },
            ""recipes"": [ { ""item"": ""$zinc"", ""resources"": [ { ""item"": ""$ore"", ""amount"": 2 } ] },
                           { ""item"": ""$hammer"", ""resources"": [ { ""item"": ""$wood"" } ] },
                           { ""item"": ""$axe"", ""enabled"": false, ""resources"": [ { ""item"": ""$wood"" } ] } ],
            ""pieces"": [ { ""name"": ""$zinc"", ""resources"": [ { ""item"": ""$stone"" } ] },
                          { ""name"": ""$wall"", ""resources"": [ { ""item"": ""$wood"" } ] } ],
            ""player"": { } }");

        // Case-insensitive order by display name: an ordinal sort would put Wall and Zinc bar
        // ahead of hammer, since capitals come first.
        Assert.Equal(new[] { "[hammer]", "[Wall]", "[Zinc bar]" }, Game.Entries(game.Frame()));
        // The entry shows the recipe's $ore ×2, not the piece's $stone; $ore has no text, so its
        // key stands as is, and the empty player holds nothing, hence have 0.
        Assert.Contains("  $ore  ×2 #CCE0FF  have 0 #FFC76B", game.Click("Zinc bar"));
    }

    [Fact]
    public void SearchMatchesNameKeyAndStationInAnyCase()
    {
        using Game game = new Game(Game.SampleWorld);
        game.Open();

        // Mixed case still matches, and forge matches both the Forge piece and the three recipes
        // made at it.
        Assert.Equal(new[] { "[Bronze nails]" }, Game.Entries(game.Type("NaIls")));
        Assert.Equal(new[] { "[Bronze axe]" }, Game.Entries(game.Type("item axe")));
        Assert.Equal(new[] { "[Bronze]", "[Bronze axe]", "[Bronze nails]", "[Forge]" }, Game.Entries(game.Type("forge")));

        // An empty result draws a single Nothing found. line, and the footer counts 0 entries.
        List<string> none = game.Type("zzz");
        Assert.Equal(new[] { "Nothing found." }, Game.Entries(none));
        Assert.Contains("F6 to close  •  0 entries", none);
    }

    [Fact]
    public void TreeShowsStationOutputAndSmeltedGoodsAsTheirOreUnlessDecomposeIsOff()
    {
        using (Game game = new Game(Game.SampleWorld))
        {
            // Bronze makes one per craft, so no Output line is drawn; its copper and tin are shown
            // as the ores they are smelted from, with the ore held counted.
            List<string> bronze = game.Open("Bronze");
            Assert.Contains("Station: Forge  lvl 2", bronze);
            Assert.DoesNotContain(bronze, l => l.StartsWith("Output"));
            Assert.Equal(new[]
            {
                "Bronze  ×1  [Forge lvl 2] #9E9E9E",
                "  Copper  ×2",
                "    Copper ore  ×2 #CCE0FF  [smelted] #9E9E9E  have 5 #9EF29E",
                "  Tin  ×1",
                "    Tin ore  ×1 #CCE0FF  [smelted] #9E9E9E  have 3 #9EF29E"
            }, Game.Details(bronze).GetRange(1, 5));

            // For the nails the station line carries no level, and ten come from each craft.
            List<string> nails = game.Click("Bronze nails");
            Assert.Contains("Station: Forge", nails);
            Assert.Contains("Output: x10 per craft", nails);
        }

        // The second argument is config text in the [General] form ConfigFile parses; with
        // decomposition off, Copper is a leaf with its own holding, 0, and no ore line appears.
        using (Game game = new Game(Game.SampleWorld, "[General]\nDecomposeProcessing = false\n"))
        {
            List<string> bronze = Game.Details(game.Open("Bronze"));
            Assert.Equal("  Copper  ×2 #CCE0FF  have 0 #FFC76B", bronze[2]);
            Assert.DoesNotContain(bronze, l => l.Contains("ore"));
        }
    }

    [Fact]
    public void QualityChoosesPerLevelAmountsLeavesFreeOnesOutAndResetsOnSelection()
    {
        using Game game = new Game(Game.SampleWorld);

        List<string> first = game.Open("Bronze axe");
        // Quality 1 is preselected and marked with a colour; at that level Leather scraps ×2 is
        // listed.
        Assert.Contains("Quality:  [1] #6B9E6B  [2]  [3]", first);
        Assert.Contains("  Leather scraps  ×2 #CCE0FF  have 0 #FFC76B", first);

        // At level 3 the amounts change, Wood 4 and Bronze 8, so 16 Copper ore against 5 held, and
        // Leather scraps, needing none there, drops out.
        List<string> third = Game.Details(game.Click("3"));
        Assert.Equal("  Wood  ×4 #CCE0FF  have 10 #9EF29E", third[2]);
        Assert.Equal("  Bronze  ×8  [Forge lvl 2] #9E9E9E", third[3]);
        Assert.Contains("Copper ore   5 / 16 #FFC76B", third);
        Assert.DoesNotContain(third, l => l.Contains("Leather"));

        // Selecting another entry resets quality to 1: Bronze's tree is back to Copper ×2.
        Assert.Contains("  Copper  ×2", game.Click("Bronze"));
    }

    [Fact]
    public void RecipeChainLeadingBackToItselfStopsAndAmbiguousSmeltingStaysRaw()
    {
        using Game game = new Game(@"{ ""recipes"": [
            { ""item"": ""$a"", ""resources"": [ { ""item"": ""$b"" } ] },
            { ""item"": ""$b"", ""resources"": [ { ""item"": ""$a"" }, { ""item"": ""$metal"" } ] } ],
            ""smelters"": [ { ""conversions"": [ { ""from"": ""$ore1"", ""to"": ""$metal"" }, { ""from"": ""$ore2"", ""to"": ""$metal"" } ] } ],
            ""player"": { } }");

        // $a needs $b, which needs $a again: the second $a is shown as a plain leaf, so the tree
        // ends. $metal comes from two different ores, so no single ore replaces it and it stays a
        // leaf. Recipes without a station show [craft].
        Assert.Equal(new[]
        {
            "$a  ×1  [craft] #9E9E9E",
            "  $b  ×1  [craft] #9E9E9E",
            "    $a  ×1 #CCE0FF  have 0 #FFC76B",
            "    $metal  ×1 #CCE0FF  have 0 #FFC76B"
        }, Game.Details(game.Open("$a")).GetRange(1, 4));
    }

    [Fact]
    public void HoldingsSumInventoryAndNearbyContainersAndRescanRecountsAfterAMove()
    {
        using Game game = new Game(Game.SampleWorld);

        // Stone 20 and Copper ore 5 are summed from the player's inventory and the containers near
        // the start position.
        List<string> forge = game.Open("Forge");
        Assert.Contains("  Stone  ×4 #CCE0FF  have 20 #9EF29E", forge);
        Assert.Contains("Copper ore   5 / 6 #FFC76B", forge);

        // Moving away changes nothing on the next frame: holdings are kept until a rescan.
        Player.m_localPlayer.transform.position = new Vector3(100f, 0f, 0f);
        Assert.Contains("Copper ore   5 / 6 #FFC76B", game.Frame());

        // After the rescan, containers near x = 100 count instead: Copper ore rises to 55 and
        // Stone falls to 0, so none of the stone was in the player's inventory.
        List<string> moved = game.Click("Rescan containers");
        Assert.Contains("Copper ore   55 / 6 #9EF29E", moved);
        Assert.Contains("Stone   0 / 4 #FFC76B", moved);
    }

    [Fact]
    public void WhileTheWindowIsOpenTheCameraStaysAndTheInventoryCountsAsOpen()
    {
        using Game game = new Game(Game.SampleWorld);
        // The sample world makes one camera, placed at the player's start, x = 0.
        GameCamera camera = UnityEngine.Object.FindObjectsByType<GameCamera>(FindObjectsSortMode.None)[0];
        game.Open();

        // While the window is open the camera stays at 0 though the player moved to 5, and
        // InventoryGui.IsVisible reports true.
        Player.m_localPlayer.transform.position = new Vector3(5f, 0f, 0f);
        game.Frame();
        Assert.Equal(0f, camera.transform.position.x);
        Assert.True(InventoryGui.IsVisible());

        // Closing the window with the toggle key lets the camera catch up with the player on that
        // frame, and IsVisible turns false.
        game.Key();
        Assert.Equal(5f, camera.transform.position.x);
        Assert.False(InventoryGui.IsVisible());
    }

    [Fact]
    public void UiLanguageChoosesRussianOrEnglishAndAutoFollowsTheGame()
    {
        // Relies on SampleWorld containing exactly this text; if it did not, Replace would change
        // nothing and the Russian cases would get an English world.
        string russianWorld = Game.SampleWorld.Replace("\"language\": \"English\"", "\"language\": \"Russian\"");
        foreach ((string world, string setting, string title) in new[]
        {
            (Game.SampleWorld, "ru", "Планировщик крафта  v0.1.0"),
            (russianWorld, "en", "Craft Planner  v0.1.0"),
            (russianWorld, "auto", "Планировщик крафта  v0.1.0"),
            (Game.SampleWorld, "auto", "Craft Planner  v0.1.0")
        })
        {
            using Game game = new Game(world, "[General]\nUiLanguage = " + setting + "\n");
            // ru and en force the language whatever the world's, auto takes the world's, and the
            // title is the first line drawn.
            Assert.Equal(title, game.Open()[0]);
        }
    }
}
