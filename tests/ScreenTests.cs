/*
 * Checks the screens and overlays of GameLevel: the death sequence, pause, camera follow and tilt,
 * HUD bars, thought bubbles and gizmo output. Each test sets state by key presses or by writing
 * component fields, then waits long enough for the timed steps before reading UI objects or
 * transforms.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 20, 21 and 23 to 26: death, pause, the camera and rocking, the HUD, thoughts and gizmos.
/// </summary>
public class ScreenTests
{
    [Fact]
    public void DeathStopsInputAndTheDeathScreenGrowsThenOffersRestartAndMenu()
    {
        Game.Load("GameLevel");
        var death = Object.FindAnyObjectByType<DeathScreenController>();
        // H costs 15 health, so 100 becomes 85.
        Game.Play("H");
        Assert.Equal(85f, Game.Survival.currentHealth, 1);
        // After K the player is dead and a held D leaves x at 0.
        Game.Play("K", "hold D 1");
        Assert.True(Game.Movement.IsDead);
        Assert.Equal(0f, Game.Player.transform.position.x);
        Assert.False(death.deathCanvasPanel.activeSelf);

        // The panel appears by 3.25 s with the oval grown to between 7 and 8 and about half
        // opaque. The text shows 1.3 s later and the buttons 0.7 s after that.
        Game.Play("wait 3.25");
        Assert.True(death.deathCanvasPanel.activeSelf);
        Assert.InRange(death.darknessOval.transform.localScale.x, 7f, 8f);
        Assert.InRange(death.darknessOval.color.a, 0.45f, 0.55f);
        Assert.False(death.deathText.gameObject.activeSelf);
        Game.Play("wait 1.3");
        Assert.Equal("Растворился в темноте", death.deathText.text);
        Assert.False(death.buttonsGroup.activeSelf);
        Game.Play("wait 0.7");
        Assert.True(death.buttonsGroup.activeSelf);

        Game.Play("click RestartLevel");
        Assert.Equal("GameLevel", SceneManager.GetActiveScene().name);
        Assert.False(Game.Movement.IsDead);
        // Waiting 6.3 s clears the whole 3.25 + 1.3 + 0.7 = 5.25 s sequence before the menu button
        // is clicked.
        Game.Play("K", "wait 6.3", "click ReturnToMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HealthAtZeroKills()
    {
        Game.Load("GameLevel");
        // An H hit of 15 on 10 health passes zero and must kill.
        Game.Survival.currentHealth = 10f;
        Game.Play("H");
        Assert.True(Game.Movement.IsDead);
    }

    [Fact]
    public void EscapePausesAndResumesAndTheMenuRestoresTime()
    {
        Game.Load("GameLevel");
        var pause = Object.FindAnyObjectByType<PauseMenu>();
        Game.Play("Escape");
        Assert.True(pause.pauseMenuPanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        // With time scale at 0, a one-second wait must leave hunger unchanged.
        float hunger = Game.Survival.hunger;
        Game.Play("wait 1");
        Assert.Equal(hunger, Game.Survival.hunger);

        Game.Play("Escape");
        Assert.False(pause.pauseMenuPanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        // Resuming and leaving for the menu through the buttons must both put time scale back to
        // 1.
        Game.Play("Escape", "click ResumeGame");
        Assert.Equal(1f, Time.timeScale);
        Game.Play("Escape", "click ExitToMenu");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CameraFollowsInsideTheBoundsAndTheShipRocks()
    {
        Game.Load("GameLevel");
        var camera = Object.FindAnyObjectByType<SmartCamera>();
        Transform view = camera.transform;
        Game.Play("wait 2");
        Assert.Equal(0f, view.position.x, 1);
        Assert.Equal(4f, view.position.y, 1);
        Game.Play("hold A 4", "wait 2");
        // 5 × 16 / 9 ≈ 8.89 is the half view width this test assumes, scaled by the deadzone
        // percent. Walking left, the camera trails the player by that margin.
        float freeZoneHalfWidth = 5f * 16f / 9f * camera.deadzoneWidthPercent;
        Assert.Equal(Game.Player.transform.position.x + freeZoneHalfWidth, view.position.x, 1);
        Game.MovePlayer(-45f, 0f);
        Game.Play("wait 3");
        // The bounds gizmo centred at -0.5 with width 93 puts the left edge at -47, so the camera
        // stops at -47 + 8.89 ≈ -38.11.
        Assert.Equal(-47f + 5f * 16f / 9f, view.position.x, 1);

        float tilt = camera.GetCameraTilt;
        Assert.InRange(Math.Abs(tilt), 0.01f, 1.5f);
        // The camera's z angle equals the tilt, the deck light adds 30 to it and the sun ray turns
        // five times as far.
        Assert.Equal(tilt, Signed(view.eulerAngles.z), 3);
        Assert.Equal(30f + tilt, Signed(camera.deckRayLight.eulerAngles.z), 3);
        Assert.Equal(tilt * 5f, Signed(Game.Find<SunRayCompensator>("SunRay").transform.eulerAngles.z), 2);

        // The hammock must change angle within 0.5 s and stay within 1.5 degrees.
        Transform hammock = Object.FindAnyObjectByType<ShipRocking>().transform;
        float before = Signed(hammock.eulerAngles.z);
        Game.Play("wait 0.5");
        Assert.NotEqual(before, Signed(hammock.eulerAngles.z));
        Assert.InRange(Math.Abs(Signed(hammock.eulerAngles.z)), 0f, 1.5f);
    }

    [Fact]
    public void HudShowsBarsCountsTheBottleAndTheBurningLight()
    {
        Game.Load("GameLevel");
        var hud = Object.FindAnyObjectByType<SurvivalUI>();
        var lights = Object.FindAnyObjectByType<UIManager>();
        PocketLightSystem pockets = Game.Pockets;
        // Digit1 lights a match and 7.5 s pass. Fill is lifetime / 15, about 0.5, and the count
        // shows 4.
        Game.Play("Digit1", "wait 7.5");
        Game.Survival.hunger = 40f;
        pockets.ropeCount = 2;
        pockets.hasBottle = true;
        pockets.waterBottleCharges = 2;
        Game.Play("wait 0.02");
        Assert.Equal(0.4f, hud.hungerImage.fillAmount, 2);
        Assert.Equal(Game.Survival.thirst / 100f, hud.thirstImage.fillAmount);
        Assert.Equal("2", hud.ropeText.text);
        Assert.True(hud.bottleImage.gameObject.activeSelf);
        // Two charges fill 2 / 3, so a full bottle here is 3 charges.
        Assert.Equal(2f / 3f, hud.bottleImage.fillAmount, 3);
        Assert.Equal("Спички: 4", lights.matchesText.text);
        Assert.True(lights.lightUIContainer.activeSelf);
        Assert.Equal("MatchIcon", lights.burningIconImage.sprite.name);
        Assert.Equal(pockets.currentItemLifetime / 15f, lights.burningIconImage.fillAmount, 2);
        Assert.Equal(0.5f, lights.burningIconImage.fillAmount, 1);

        pockets.waterBottleCharges = 0;
        // Eight more seconds take the match past 15 s, so its container hides, and with 0 charges
        // the bottle image hides as well.
        Game.Play("wait 8");
        Assert.False(hud.bottleImage.gameObject.activeSelf);
        Assert.False(lights.lightUIContainer.activeSelf);
    }

    [Fact]
    public void AThoughtShowsForItsTimeAndANewOneRestartsIt()
    {
        Game.Load("GameLevel");
        GameObject bubble = Game.Player.GetComponent<PlayerThoughts>().bubbleContainer;
        Game.Play("Z");
        Assert.True(bubble.activeSelf);
        // The Digit4 thought at 2 s restarts the timer. It is still shown 2 s later and gone by
        // 2.6 s.
        Game.Play("wait 2", "Digit4");
        Assert.Equal("У меня нет еды...", Game.Thought);
        Game.Play("wait 2");
        Assert.True(bubble.activeSelf);
        Game.Play("wait 0.6");
        Assert.False(bubble.activeSelf);
    }

    [Fact]
    public void GizmosShowTheKnifeTheCameraAndThePlayer()
    {
        Game.Load("GameLevel");
        // Each gizmo comes back as one line of text, shape first, then colour, then two vectors.
        string[] shapes = Commands.Run("gizmos").Split(Environment.NewLine);
        Assert.Contains("wire sphere RGBA(1.000, 0.000, 0.000, 1.000) (0.80, 0.90, 0.00) (0.60, 0.60, 0.60)", shapes);
        // This cube spans x from -47 to 46 and y from -1 to 12.
        Assert.Contains("wire cube RGBA(0.000, 0.000, 1.000, 1.000) (-0.50, 5.50, 0.00) (93.00, 13.00, 1.00)", shapes);
        // Only the prefix and size are fixed here, since the middle vector moves with the camera.
        Assert.Contains(shapes, s => s.StartsWith("wire cube RGBA(0.000, 1.000, 0.000, 1.000)") && s.EndsWith("(8.89, 4.00, 0.10)"));
        Assert.Contains("wire cube RGBA(0.000, 1.000, 0.000, 1.000) (0.50, 1.00, 0.00) (0.60, 1.50, 0.00)", shapes);
        Assert.Contains("line RGBA(1.000, 0.920, 0.016, 1.000) (0.50, 1.75, 0.00) (0.50, 0.25, 0.00)", shapes);
        Assert.Equal(22, shapes.Count(s => s.StartsWith("line RGBA(0.000, 1.000, 1.000, 1.000)")));
    }

    /// <summary>
    /// Maps angles above 180 into negatives, so 359.5 reads as -0.5 and small tilts either way
    /// compare directly.
    /// </summary>
    private static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;
}
