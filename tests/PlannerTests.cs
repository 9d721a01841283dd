using System.Collections.Generic;
using Xunit;

namespace CraftPlanner.Tests;

public class PlannerTests
{
    [Fact]
    public void ChoosingATargetAmountRebuildsTheTreeAndTotalsForIt()
    {
        using Game game = new Game(Game.SampleWorld);
        game.Open("Bronze nails");

        List<string> five = Game.Details(game.Click("×5"));
        Assert.Equal("Bronze nails  ×5  [Forge] #9E9E9E", five[1]);
        Assert.Equal("  Bronze  ×1  [Forge lvl 2] #9E9E9E", five[2]);
        Assert.Contains("Copper ore   5 / 2 #9EF29E", five);

        List<string> back = Game.Details(game.Click("×25"));
        Assert.Equal("Bronze nails  ×25  [Forge] #9E9E9E", back[1]);
        Assert.Equal("  Bronze  ×3  [Forge lvl 2] #9E9E9E", back[2]);
        Assert.Contains("Copper ore   5 / 6 #FFC76B", back);

        Assert.Equal("Bronze nails  ×1  [Forge] #9E9E9E", Game.Details(game.Click("×1"))[1]);
    }
}
