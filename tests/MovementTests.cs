/*
 * Drives the GameLevel scene through scripted key presses, holds and waits, then checks the
 * player's position, collider shape and movement flags after each step. Every test starts with
 * Game.Load and reads the player through the X and Y shortcuts or Game.Movement.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Jobs 3 to 7: walking, jumping, fall damage, crawling and ledges.
/// </summary>
public class MovementTests
{
    /// <summary>
    /// X and Y read the live transform on each access, so every assertion sees the position left by
    /// the latest Play call.
    /// </summary>
    private static float X => Game.Player.transform.position.x;
    private static float Y => Game.Player.transform.position.y;

    [Fact]
    public void WalkingMovesAtItsSpeedAndTurnsThePlayer()
    {
        Game.Load("GameLevel");
        var shape = Game.Player.GetComponent<CapsuleCollider2D>();
        Game.Play("hold D 1");
        // The expectation counts 59 frames of travel for a one-second hold: 2.22 × 59 / 60 ≈ 2.18.
        Assert.Equal(2.22f * 59f / 60f, X, 2);
        Assert.True(Game.Movement.playerVisuals.localScale.x > 0f);

        Game.Play("hold LeftArrow 1");
        // A second of walking back leaves the player one frame's travel, 2.22 / 60 ≈ 0.037, right
        // of the start, and facing left moves the collider offset to -0.05.
        Assert.Equal(2.22f / 60f, X, 2);
        Assert.True(Game.Movement.playerVisuals.localScale.x < 0f);
        Assert.Equal(-0.05f, shape.offset.x, 3);
    }

    [Fact]
    public void SpaceJumpsAndThePlayerLandsBack()
    {
        Game.Load("GameLevel");
        // At 0.4 s the jump should be near its top, between 0.75 and 0.82, and one more second
        // brings the player back to the floor.
        Game.Play("Space", "wait 0.4");
        Assert.InRange(Y, 0.75f, 0.82f);
        Game.Play("wait 1");
        Assert.Equal(0f, Y, 3);
        Assert.True(Game.Movement.IsGrounded);
    }

    [Fact]
    public void NoJumpWhileCrawlingOrPushingABox()
    {
        Game.Load("GameLevel");
        Host.Press(Key.LeftCtrl);
        Game.Play("Space", "wait 0.3");
        Host.Release(Key.LeftCtrl);
        Assert.Equal(0f, Y, 3);

        // Two seconds of walking reach a box. The first E grabs it and blocks the jump, and the
        // second E lets go so that Space rises above 0.3 within 0.1 s.
        Game.Play("hold D 2", "E", "Space", "wait 0.3");
        Assert.Equal(0f, Y, 3);
        Game.Play("E", "Space", "wait 0.1");
        Assert.True(Y > 0.3f);
    }

    [Fact]
    public void ADropOfMoreThanFourCostsHealth()
    {
        Game.Load("GameLevel");
        // A plain jump lands with no loss, so damage counts only the part of a drop past 4.
        // Landing at Y = 0.2 from 5.2 is a drop of 5.0, 1.0 past the limit, which costs 15 health.
        Game.Play("Space", "wait 1");
        Assert.Equal(100f, Game.Survival.currentHealth);

        Game.MovePlayer(16.5f, 5.2f);
        Game.Play("wait 0.1", "hold D 0.5");
        Assert.True(Game.RunUntil(() => Game.Survival.currentHealth < 100f, 2f));
        // The drop ends where the ground check first sees the floor, up to 0.5 above it.
        Assert.Equal(100f - (5.2f - Y - 4f) * 15f, Game.Survival.currentHealth, 1);
    }

    [Fact]
    public void CrawlingTogglesTheColliderAndStaysDownUnderACeiling()
    {
        Game.Load("GameLevel");
        var shape = Game.Player.GetComponent<CapsuleCollider2D>();
        Game.MovePlayer(21f, 0f);
        // C lays the capsule flat at 2.2 × 0.9 and cuts the speed to 1.75, again counted over 59
        // frames.
        Game.Play("C");
        Assert.True(Game.Movement.IsCrawling);
        Assert.Equal(CapsuleDirection2D.Horizontal, shape.direction);
        Assert.Equal(new Vector2(2.2f, 0.9f), shape.size);
        Game.Play("hold D 1");
        Assert.Equal(21f + 1.75f * 59f / 60f, X, 2);

        // Under the ceiling a second C keeps the player crawling. Two more seconds of walking
        // clear it, and then C stands the player up at 0.9 × 2.2.
        Game.Play("hold D 1", "C");
        Assert.True(Game.Movement.IsCrawling);
        Game.Play("hold D 2", "C");
        Assert.False(Game.Movement.IsCrawling);
        Assert.Equal(new Vector2(0.9f, 2.2f), shape.size);

        Game.Play("hold LeftCtrl 0.5");
        Assert.True(Game.Movement.IsCrawling);
        Game.Play("wait 0.1");
        Assert.False(Game.Movement.IsCrawling);
    }

    [Fact]
    public void CrawlIsKeptUnderACeilingAfterCtrlIsReleased()
    {
        Game.Load("GameLevel");
        Game.MovePlayer(21f, 0f);
        // Ctrl held through two seconds of crawling from x = 21 ends under the ceiling, where the
        // release, the wait and Space all leave the player down. Walking out stands the player up
        // with no key.
        Host.Press(Key.LeftCtrl);
        Game.Play("hold D 2");
        Host.Release(Key.LeftCtrl);
        Game.Play("wait 0.5", "Space", "wait 0.3");
        Assert.True(Game.Movement.IsCrawling);
        Assert.Equal(0f, Y, 3);

        Game.Play("hold D 2");
        Assert.False(Game.Movement.IsCrawling);
    }

    [Fact]
    public void JumpingAtALedgeHangsThenDropsOrClimbs()
    {
        Game.Load("GameLevel");
        Game.HangAtTheLedge();
        Assert.True(Game.Movement.IsClimbing);
        Assert.Equal(8.7f, X, 2);
        Assert.Equal(0.3f, Y, 2);

        Game.Play("S", "wait 1");
        Assert.False(Game.Movement.IsClimbing);
        Assert.Equal(0f, Y, 3);

        // Stepping back, jumping to hang again and pressing UpArrow climbs onto the top at (9.3,
        // 1.3).
        Game.Play("hold D 0.2", "Space", "wait 0.5", "UpArrow", "wait 1");
        Assert.Equal(9.3f, X, 2);
        Assert.Equal(1.3f, Y, 2);
        Assert.True(Game.Movement.IsGrounded);
    }
}
