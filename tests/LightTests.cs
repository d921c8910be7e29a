/*
 * Checks lighting pocket items with the digit keys, their burn-out and the lamp's flicker, by
 * reading the player light, hand sprite, animator parameter and lamp intensity frame by frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>
/// Jobs 8 and 9: lights from the pockets, and flicker.
/// </summary>
public class LightTests
{
    [Fact]
    public void DigitKeysLightItemsFromThePockets()
    {
        Game.Load("GameLevel");
        PocketLightSystem pockets = Game.Pockets;
        PlayerMovement movement = Game.Movement;
        Game.Play("Digit1");
        // Digit1 uses a match, leaving 4, and sets a 1.8 outer radius; the intensity is only held
        // to a range.
        Assert.Equal((4, PocketLightSystem.LightType.Match), (pockets.matchCount, pockets.currentLight));
        Assert.True(pockets.playerLight.enabled);
        Assert.Equal(1.8f, pockets.playerLight.pointLightOuterRadius);
        Assert.InRange(pockets.playerLight.intensity, 0.5f, 1.3f);
        Assert.True(movement.handItemSpriteRenderer.gameObject.activeSelf);
        Assert.Same(movement.matchSprite, movement.handItemSpriteRenderer.sprite);
        Assert.Equal(movement.matchLightSettings.mainOuterRadius, movement.centerMainLight.pointLightOuterRadius);
        Assert.Equal(true, Game.Player.GetComponentInChildren<Animator>().parameters["isHoldingLight"]);

        Game.Play("Digit3");
        // Digit3 and then Digit2 switch to a wax candle (radius 5.5, none left) and a fat candle
        // (radius 3.5, one left).
        Assert.Equal((0, PocketLightSystem.LightType.WaxCandle, 5.5f), (pockets.waxCandleCount, pockets.currentLight, pockets.playerLight.pointLightOuterRadius));
        Assert.Same(movement.waxCandleSprite, movement.handItemSpriteRenderer.sprite);
        Game.Play("Digit2");
        Assert.Equal((1, PocketLightSystem.LightType.FatCandle, 3.5f), (pockets.fatCandleCount, pockets.currentLight, pockets.playerLight.pointLightOuterRadius));

        pockets.matchCount = 0;
        // With no matches, Digit1 shows a thought and keeps the fat candle lit.
        Game.Play("Digit1");
        Assert.Equal("У меня нет спичек...", Game.Thought);
        Assert.Equal(PocketLightSystem.LightType.FatCandle, pockets.currentLight);
    }

    [Fact]
    public void ALightBurnsOutAfterItsDuration()
    {
        Game.Load("GameLevel");
        PocketLightSystem pockets = Game.Pockets;
        // A match lasts between 14.9 and 15.1 s; on burning out the light, hand item, candle
        // weapon and holding flag all go off.
        Game.Play("Digit1", "wait 14.9");
        Assert.Equal(PocketLightSystem.LightType.Match, pockets.currentLight);

        Game.Play("wait 0.2");
        Assert.Equal(PocketLightSystem.LightType.None, pockets.currentLight);
        Assert.False(pockets.playerLight.enabled);
        Assert.False(Game.Movement.handItemSpriteRenderer.gameObject.activeSelf);
        Assert.False(Game.Movement.candleWeapon.activeSelf);
        Assert.Equal(false, Game.Player.GetComponentInChildren<Animator>().parameters["isHoldingLight"]);
    }

    [Fact]
    public void FlickerChangesIntensityEveryFlickerSpeedWithinItsRange()
    {
        Game.Load("GameLevel");
        var lamp = Game.Find<Light2D>("Lamp");
        var flicker = lamp.GetComponent<LightFlicker>();
        // Only changes are recorded, so repeated values don't count; 60 frames are one second, in
        // which 8 to 10 changes are accepted.
        var values = new List<float> { lamp.intensity };
        for (int frame = 0; frame < 60; frame++)
        {
            Host.RunFrame();
            if (lamp.intensity != values[values.Count - 1]) values.Add(lamp.intensity);
        }
        Assert.InRange(values.Count - 1, 8, 10);
        // The first entry is the intensity from before these frames, so only later values are held
        // to the flicker range.
        Assert.All(values.GetRange(1, values.Count - 1), v => Assert.InRange(v, flicker.minIntensity, flicker.maxIntensity));
    }
}
