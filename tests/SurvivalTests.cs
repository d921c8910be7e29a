/*
 * Checks hunger, thirst and health over time, crafting, eating and drinking from the pockets, and
 * bottle breakage in GameLevel. Tests write fields on Game.Survival and Game.Pockets directly, run
 * waits or key presses, and compare the resulting values and the latest thought text.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 10 to 12: hunger, thirst and health; crafting, eating and drinking; the bottle.
/// </summary>
public class SurvivalTests
{
    [Fact]
    public void HungerAndThirstFallAndEmptyOnesCostHealth()
    {
        Game.Load("GameLevel");
        PlayerSurvival survival = Game.Survival;
        float hunger = survival.hunger, thirst = survival.thirst;
        Game.Play("wait 10");
        // In 10 s hunger falls by 5 and thirst by 8, that is 0.5 and 0.8 per second.
        Assert.Equal(hunger - 5f, survival.hunger, 1);
        Assert.Equal(thirst - 8f, survival.thirst, 1);

        survival.hunger = 0f;
        survival.thirst = 0f;
        Game.Play("wait 2");
        // With both at 0, health drops 5 in 2 s, 2.5 per second.
        Assert.Equal(95f, survival.currentHealth, 1);
        Assert.Contains(Game.Thought, survival.criticalBothThoughts);
    }

    [Fact]
    public void HealthRegeneratesOnlyWithBothAboveTheThresholdAndEachEmptyStatHasItsOwnRate()
    {
        Game.Load("GameLevel");
        PlayerSurvival survival = Game.Survival;
        survival.currentHealth = 50f;
        Game.Play("wait 2");
        // With both stats high, health regains 1 per second: 50 + 2 = 52.
        Assert.Equal(52f, survival.currentHealth, 1);
        // Hunger at 59 is below the regeneration threshold, so health holds at 52.
        survival.hunger = 59f;
        Game.Play("wait 2");
        Assert.Equal(52f, survival.currentHealth, 1);
        survival.hunger = 29f;
        Game.Play("wait 3.1");
        Assert.Contains(Game.Thought, survival.hungerThoughts);

        survival.hunger = 0f;
        Game.Play("wait 2");
        // Empty hunger alone costs 1 per second (52 to 50) and empty thirst alone 1.5 (50 to 47),
        // and together they add to the 2.5 of the first test.
        Assert.Equal(50f, survival.currentHealth, 1);
        Assert.Contains(Game.Thought, survival.criticalHungerThoughts);
        survival.hunger = 50f;
        survival.thirst = 0f;
        Game.Play("wait 2");
        Assert.Equal(47f, survival.currentHealth, 1);
    }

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

        // One rope and one fat make 3 candles. A second Z with none left gives the refusal
        // thought.
        Game.Play("Z");
        Assert.Equal((0, 0, 3), (pockets.ropeCount, pockets.fatCount, pockets.fatCandleCount));
        Game.Play("Z");
        Assert.Equal("Не из чего крафтить. Нужна 1 веревка и 1 жир.", Game.Thought);

        Game.Play("Digit4");
        Assert.Equal(0, pockets.foodCount);
        // Eating takes hunger from 50 to about 85, a gain near 35 with the upper edge allowing for
        // drain in the frame. Drinking below gives thirst the same gain.
        Assert.InRange(Game.Survival.hunger, 84.5f, 85f);

        Game.Play("Q");
        Assert.Equal(0, pockets.waterBottleCharges);
        Assert.InRange(Game.Survival.thirst, 84.5f, 85f);
        Game.Play("Q");
        Assert.Equal("Бутылка пуста!", Game.Thought);
        pockets.hasBottle = false;
        Game.Play("Q");
        Assert.Equal("У меня нет бутылки, чтобы пить на ходу.", Game.Thought);
    }

    [Fact]
    public void TwoRatHitsBreakTheBottle()
    {
        Game.Load("GameLevel");
        PocketLightSystem pockets = Game.Pockets;
        pockets.hasBottle = true;
        pockets.waterBottleCharges = 3;
        // Rats near x = 36 should break the bottle within 10 s, emptying its charges. Health
        // between 80 and 85 allows two hits.
        Game.MovePlayer(36f, 0f);

        Assert.True(Game.RunUntil(() => !pockets.hasBottle, 10f));
        Assert.Equal(0, pockets.waterBottleCharges);
        Assert.Equal("О нет! Крысы разбили бутылку!", Game.Thought);
        Assert.InRange(Game.Survival.currentHealth, 80f, 85f);
    }

    [Fact]
    public void ADrinkResetsTheHitsTowardBreakingTheBottle()
    {
        Game.Load("GameLevel");
        PocketLightSystem pockets = Game.Pockets;
        pockets.hasBottle = true;
        pockets.waterBottleCharges = 3;
        // Each H counts as a hit toward breaking the bottle. The Q drink between the first two
        // resets the count, so the bottle survives two H presses and only the third breaks it.
        Game.Play("H", "Q", "H");
        Assert.True(pockets.hasBottle);
        Game.Play("H");
        Assert.False(pockets.hasBottle);
        Assert.Equal(0, pockets.waterBottleCharges);
    }
}
