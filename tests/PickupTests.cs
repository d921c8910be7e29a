using UnityEngine;
using Xunit;

/// <summary>
/// Job 17: pickups.
/// </summary>
public class PickupTests
{
    [Fact]
    public void WalkingOntoPickupsPutsThemInThePockets()
    {
        Game.Load("GameLevel");
        Game.Play("hold A 9");

        PocketLightSystem pockets = Game.Pockets;
        Assert.Equal((6, 3, 2, 1, 1, 1), (pockets.matchCount, pockets.fatCandleCount, pockets.waxCandleCount, pockets.foodCount, pockets.ropeCount, pockets.fatCount));
        Assert.True(pockets.hasBottle);
        Assert.Empty(Host.FindAll<ItemPickup>());
    }
}
