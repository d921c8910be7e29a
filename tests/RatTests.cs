/*
 * Checks rat behaviour in GameLevel by running frames or scripted input and reading each rat's
 * state, position and health against the player's. Rats are found by scene name, and the player's
 * health is the signal that an attack has landed.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Job 19: the rats.
/// </summary>
public class RatTests
{
    /// <summary>
    /// Only horizontal separation is measured, so a hanging player directly above a rat counts as
    /// near.
    /// </summary>
    private static float Distance(RatAI rat) => Mathf.Abs(rat.transform.position.x - Game.Player.transform.position.x);

    [Fact]
    public void RatPatrolsThenAttacksAPlayerInTheDark()
    {
        Game.Load("GameLevel");
        var rat = Game.Find<RatAI>("QuietRat");
        float min = float.MaxValue, max = float.MinValue;
        // Over 600 frames the quiet rat's patrol should span exactly x = -38 to -34 while it stays
        // Roaming.
        for (int frame = 0; frame < 600; frame++)
        {
            Host.RunFrame();
            min = Mathf.Min(min, rat.transform.position.x);
            max = Mathf.Max(max, rat.transform.position.x);
        }
        Assert.Equal(RatAI.RatState.Roaming, rat.currentState);
        Assert.Equal(-38f, min, 1);
        Assert.Equal(-34f, max, 1);

        // At x = -31 the player is 3 past the patrol edge. One bite within 8 s should take health
        // from 100 to 90.
        Game.MovePlayer(-31f, 0f);
        Assert.True(Game.RunUntil(() => Game.Survival.currentHealth < 100f, 8f));
        Assert.Equal(90f, Game.Survival.currentHealth, 0);
    }

    [Fact]
    public void RatAttacksAPlayerHangingJustAboveIt()
    {
        Game.Load("GameLevel");
        Game.HangAtTheLedge();
        Assert.True(Game.Movement.IsClimbing);
        var rat = Game.Find<RatAI>("QuietRat");
        // The rat is placed under the ledge where the player hangs at (8.7, 0.3).
        rat.transform.position = new Vector3(5.2f, 0f, 0f);
        Assert.True(Game.RunUntil(() => Game.Survival.currentHealth < 100f, 5f));
    }

    [Fact]
    public void LightMakesTheQuietRatFleeAndKeepsTheAggressiveOneOutside()
    {
        Game.Load("GameLevel");
        var quiet = Game.Find<RatAI>("QuietRat");
        Game.MovePlayer(quiet.transform.position.x + 1f, 0f);
        Game.Play("Digit2", "wait 1");
        Assert.Equal(RatAI.RatState.Fleeing, quiet.currentState);
        Assert.True(Distance(quiet) > 3.5f);

        var aggressive = Game.Find<RatAI>("AggressiveRat");
        Game.MovePlayer(aggressive.transform.position.x + 1f, 0f);
        // Under the Digit3 light the aggressive rat holds off 5.5 to 5.9 away and is still there
        // two seconds later.
        Game.Play("Digit3", "wait 1.7");
        Assert.Equal(RatAI.RatState.Stalking, aggressive.currentState);
        Assert.InRange(Distance(aggressive), 5.5f, 5.9f);
        Game.Play("wait 2");
        Assert.Equal(RatAI.RatState.Stalking, aggressive.currentState);
        Assert.InRange(Distance(aggressive), 5.5f, 5.9f);
    }

    [Fact]
    public void AggressiveRatIgnoresAMatch()
    {
        Game.Load("GameLevel");
        var aggressive = Game.Find<RatAI>("AggressiveRat");
        Game.MovePlayer(aggressive.transform.position.x + 1f, 0f);
        Game.Play("Digit1");
        Assert.True(Game.RunUntil(() => Game.Survival.currentHealth < 100f, 5f));
        Assert.Equal(PocketLightSystem.LightType.Match, Game.Pockets.currentLight);
    }

    [Fact]
    public void HitRatRetreatsAndAtZeroHealthDiesFadesAndIsRemoved()
    {
        Game.Load("GameLevel");
        var rat = Game.Find<RatAI>("QuietRat");
        // With the player 3 to the left, a hit sends the rat right, away from the player.
        Game.MovePlayer(rat.transform.position.x - 3f, 0f);
        rat.TakeDamage(2);
        Assert.Equal(RatAI.RatState.Retreating, rat.currentState);
        Assert.True(rat.GetComponent<Rigidbody2D>().linearVelocity.x > 0f);

        // Two hits of 2 kill it. After 3 s it is about half faded, and by 3.6 s the object is
        // destroyed, which Unity's bool conversion reports as false.
        rat.TakeDamage(2);
        Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), rat.gameObject.layer);
        Game.Play("wait 3");
        Assert.InRange(rat.GetComponent<SpriteRenderer>().color.a, 0.4f, 0.6f);
        Game.Play("wait 0.6");
        Assert.False(rat);
    }

    [Fact]
    public void UnhurtRatHealsAfterFortySeconds()
    {
        Game.Load("GameLevel");
        var rat = Game.Find<RatAI>("QuietRat");
        rat.TakeDamage(2);
        // Health is 2 just before 40 s without a hit and back to its full 4 just after.
        Game.Play("wait 39.9");
        Assert.Equal(2, Game.Private<int>(rat, "currentHealth"));
        Game.Play("wait 0.2");
        Assert.Equal(4, Game.Private<int>(rat, "currentHealth"));
    }
}
