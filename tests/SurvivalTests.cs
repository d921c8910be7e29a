using Xunit;

/// <summary>
/// Jobs 10 to 12: hunger, thirst and health; crafting, eating and drinking; the bottle.
/// </summary>
public class SurvivalTests
{
    [Fact]
    public void CraftingEatingAndDrinkingUseThePockets()
    {
        Game.Load("GameLevel");
        PocketLightSystem pockets = Game.Pockets;
        pockets.ropeCount = 1;
        pockets.fatCount = 1;
        pockets.foodCount = 1;
        pockets.hasBottle = true;
        pockets.waterBottleCharges = 1;
        Game.Survival.hunger = 50f;
        Game.Survival.thirst = 50f;

        Game.Play("Z");
        Assert.Equal((0, 0, 3), (pockets.ropeCount, pockets.fatCount, pockets.fatCandleCount));
        Game.Play("Z");
        Assert.Equal("Не из чего крафтить. Нужна 1 веревка и 1 жир.", Game.Thought);

        Game.Play("Digit4");
        Assert.Equal(0, pockets.foodCount);
        Assert.InRange(Game.Survival.hunger, 84.5f, 85f);

        Game.Play("Q");
        Assert.Equal(0, pockets.waterBottleCharges);
        Assert.InRange(Game.Survival.thirst, 84.5f, 85f);
        Game.Play("Q");
        Assert.Equal("Бутылка пуста!", Game.Thought);
    }
}
