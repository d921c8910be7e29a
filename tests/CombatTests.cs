/*
 * Tests the knife against a rat and the crate's break stages by typing input lines, reading
 * private fields by reflection where needed. Each test reloads the level and sets damage or loot
 * before swinging.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 13 and 14: the knife, and the destructible crate.
/// </summary>
public class CombatTests
{
    [Fact]
    public void KnifeHitsARatByTheWholePartOfItsDamageAfterTheDelayWithACooldown()
    {
        Game.Load("GameLevel");
        RatAI rat = StillRatInFront();
        Game.Player.GetComponent<PlayerCombat>().attackDamage = 3.9f;
        // With 3.9 damage the rat still has 4 health 0.1 s after F and 1 by 0.2 s, so the hit
        // lands after a delay and takes 3, the whole part.
        Game.Play("F", "wait 0.1");
        Assert.Equal(4, Game.Private<int>(rat, "currentHealth"));
        Game.Play("wait 0.1");
        Assert.Equal(1, Game.Private<int>(rat, "currentHealth"));

        // This returns the same rat, moved back into reach and stopped before the next swings.
        rat = StillRatInFront();
        // Health is still 1 after an F within 0.3 s, so that swing fell in the cooldown; the F
        // after it moves the rat to the Ignore Raycast layer.
        Game.Play("F", "wait 0.3");
        Assert.Equal(1, Game.Private<int>(rat, "currentHealth"));
        Game.Play("F", "wait 0.2");
        Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), rat.gameObject.layer);
    }

    [Fact]
    public void KnifeIsNotUsedWhileCrawling()
    {
        Game.Load("GameLevel");
        RatAI rat = StillRatInFront();
        // After C starts a crawl, the F press leaves the rat at its starting 4 health.
        Game.Play("C", "F", "wait 0.3");
        Assert.Equal(4, Game.Private<int>(rat, "currentHealth"));
    }

    [Fact]
    public void HitsCrackTheCrateUntilItDropsItsLootAndGoes()
    {
        Game.Load("GameLevel");
        var crate = Object.FindAnyObjectByType<DestructibleObject>();
        var sprite = crate.GetComponent<SpriteRenderer>();
        Game.Player.GetComponent<PlayerCombat>().attackDamage = 12f;
        Game.MovePlayer(-22f, 0f);
        // Walks left from x -22 to the crate; at 12 damage the first hit cracks it, the second
        // splits it and the third disables its collider and drops a match.
        Game.Play("hold A 0.5", "F", "wait 0.5");
        Assert.Equal("CrateCracked", sprite.sprite.name);
        Game.Play("F", "wait 0.5");
        Assert.Equal("CrateSplit", sprite.sprite.name);

        Game.Play("F", "wait 0.2");
        Assert.False(crate.GetComponent<Collider2D>().enabled);
        Assert.Contains(Host.FindAll<ItemPickup>(), p => p.name == "MatchPickup(Clone)");
        // The crate still exists 1.4 s after the last hit and is gone by 1.7 s.
        Game.Play("wait 1.2");
        Assert.True(crate);
        Game.Play("wait 0.3");
        Assert.False(crate);
    }

    [Fact]
    public void WithoutDropChanceTheCrateDropsAllItsLoot()
    {
        Game.Load("GameLevel");
        var crate = Object.FindAnyObjectByType<DestructibleObject>();
        // With the drop chance off, even an entry whose chance is 0 drops; 30 damage breaks the
        // crate with one F, leaving two spawned clones.
        crate.useDropChance = false;
        crate.lootTable[1].dropChance = 0f;
        Game.Player.GetComponent<PlayerCombat>().attackDamage = 30f;
        Game.MovePlayer(-22f, 0f);
        Game.Play("hold A 0.5", "F", "wait 0.2");
        Assert.Equal(2, Host.FindAll<ItemPickup>().Count(p => p.name.EndsWith("(Clone)")));
    }

    /// <summary>
    /// The quiet rat, its AI switched off, standing in the knife's reach.
    /// </summary>
    private static RatAI StillRatInFront()
    {
        var rat = Game.Find<RatAI>("QuietRat");
        rat.enabled = false;
        rat.transform.position = new Vector3(0.8f, 0f, 0f);
        rat.GetComponent<Rigidbody2D>().linearVelocity = Vector2.zero;
        return rat;
    }
}
