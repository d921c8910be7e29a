/*
 * Checks the level's interactive objects by walking the player to them with held keys and pressing
 * E, then reading pockets, survival stats, sprites, the thought bubble and the active scene. Each
 * test loads the level afresh.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Jobs 15 to 18 and 22: the barrel, the chest, pickups, the box and the exit hatch.
/// </summary>
public class InteractionTests
{
    [Fact]
    public void BarrelQuenchesThirstOrFillsTheBottleUntilItIsEmpty()
    {
        Game.Load("GameLevel");
        var barrel = Object.FindAnyObjectByType<InteractiveBarrel>();
        PocketLightSystem pockets = Game.Pockets;
        Game.Survival.thirst = 20f;
        Game.Play("hold A 3.6");
        // Thirst is read just before E, since it may change during the walk; one drink adds 50 and
        // leaves the barrel 9 charges.
        float thirst = Game.Survival.thirst;
        Game.Play("E");
        Assert.Equal(thirst + 50f, Game.Survival.thirst, 1);
        Assert.Equal(9, barrel.waterCharges);

        pockets.hasBottle = true;
        pockets.waterBottleCharges = 1;
        // With a bottle the same E fills it from 1 to 3 and takes one more barrel charge, leaving
        // 8.
        Game.Play("E");
        Assert.Equal((3, 8), (pockets.waterBottleCharges, barrel.waterCharges));

        barrel.waterCharges = 0;
        Game.Play("E");
        // With no charges left, E only shows the empty-barrel thought.
        Assert.Equal("Ром в бочке закончилась. Здесь сухо.", Game.Thought);
    }

    [Fact]
    public void ChestGivesItsSuppliesOnce()
    {
        Game.Load("GameLevel");
        PocketLightSystem pockets = Game.Pockets;
        Game.Play("hold A 1.5");
        Assert.Equal("Я могу открыть сундук! Нажмите E", Game.Thought);

        Game.Play("E");
        Assert.Equal((6, 2, 1, true, 3), (pockets.matchCount, pockets.waxCandleCount, pockets.foodCount, pockets.hasBottle, pockets.waterBottleCharges));
        Assert.Equal("ChestOpened", Object.FindAnyObjectByType<InteractiveChest>().GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("О, припасы! Это спасет мне жизнь.", Game.Thought);
        // A second E on the opened chest gives nothing more, so the match count stays 6.
        Game.Play("E");
        Assert.Equal(6, pockets.matchCount);
    }

    [Fact]
    public void WalkingOntoPickupsPutsThemInThePockets()
    {
        Game.Load("GameLevel");
        // Nine seconds walking left passes over every pickup, so none remain afterwards.
        Game.Play("hold A 9");

        PocketLightSystem pockets = Game.Pockets;
        Assert.Equal((6, 3, 2, 1, 1, 1), (pockets.matchCount, pockets.fatCandleCount, pockets.waxCandleCount, pockets.foodCount, pockets.ropeCount, pockets.fatCount));
        Assert.True(pockets.hasBottle);
        Assert.Empty(Host.FindAll<ItemPickup>());
    }

    [Fact]
    public void GrabbedBoxIsPushedAtItsSpeedAndLetGoByEOrAHit()
    {
        Game.Load("GameLevel");
        var box = Object.FindAnyObjectByType<PushableBox>();
        Game.Play("hold D 2");
        Assert.Equal("Этот ящик можно сдвинуть! Нажмите E", Game.Thought);

        Game.Play("E");
        Assert.True(Game.Movement.isPushingBox);
        Assert.Same(box, Game.Movement.currentBox);
        float start = Game.Player.transform.position.x, boxStart = box.transform.position.x;
        Game.Play("hold D 1");
        // The expected distance is the push speed over 59 of the hold's 60 frames of 1/60 s; the
        // box moves the same distance.
        Assert.Equal(box.playerPushSpeed * 59f / 60f, Game.Player.transform.position.x - start, 2);
        Assert.Equal(Game.Player.transform.position.x - start, box.transform.position.x - boxStart, 3);
        Assert.Equal("Push_Hold", Game.Player.GetComponentInChildren<Animator>().playing[0]);
        Assert.True(box.audioSource.isPlaying);
        Assert.Same(box.dragSound, box.audioSource.clip);

        Game.Play("E");
        Assert.False(Game.Movement.isPushingBox);
        // Letting go with E restores push speed to 1 and removes the joint to the box.
        Assert.Equal(1f, Game.Movement.pushSpeed);
        Assert.Null(box.GetComponent<FixedJoint2D>());

        // The box is grabbed again, then H lets it go.
        Game.Play("E", "H");
        Assert.False(box.isGrabbed);
        Assert.False(Game.Movement.isPushingBox);
    }

    [Fact]
    public void RatsPassThroughTheBoxOnceTheyTouchItButACrateStopsIt()
    {
        Game.Load("GameLevel");
        var rat = Game.Find<RatAI>("QuietRat");
        rat.enabled = false;
        var ratBody = rat.GetComponent<Rigidbody2D>();
        rat.transform.position = new Vector3(6f, 0f, 0f);
        ratBody.linearVelocity = new Vector2(-2f, 0f);
        Game.Play("wait 1");
        // The rat sent left at 2 units/s stops near x 4.9 on first touching the box, then passes
        // through it on the next push, ending left of x 3.
        Assert.Equal(4.9f, rat.transform.position.x, 1);

        ratBody.linearVelocity = new Vector2(-2f, 0f);
        Game.Play("wait 1");
        Assert.True(rat.transform.position.x < 3f);

        Game.Find<DestructibleObject>("Crate").transform.position = new Vector3(7f, 0f, 0f);
        Game.Play("hold D 2", "E", "hold D 3");
        // With the crate moved to x 7, pushing right stops the box at x 6.
        Assert.Equal(6f, Object.FindAnyObjectByType<PushableBox>().transform.position.x, 2);
    }

    [Fact]
    public void HatchShowsItsHintAndEEndsTheGame()
    {
        Game.Load("GameLevel");
        var exit = Object.FindAnyObjectByType<ExitTrigger>();
        Game.MovePlayer(28f, 0f);
        Game.Play("hold D 0.7");
        Assert.True(exit.interactionHint.activeSelf);
        Game.Play("hold A 0.7");
        Assert.False(exit.interactionHint.activeSelf);

        Game.Play("hold D 0.7", "E");
        Assert.True(exit.victoryText.gameObject.activeSelf);
        Assert.Equal(exit.message, exit.victoryText.text);
        // The scene changes between 2.9 and 3.1 s after E; until then the level stays active.
        Game.Play("wait 2.9");
        Assert.Equal("GameLevel", SceneManager.GetActiveScene().name);
        Game.Play("wait 0.2");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HatchIsUsedOnlyOnce()
    {
        Game.Load("GameLevel");
        var exit = Object.FindAnyObjectByType<ExitTrigger>();
        Game.MovePlayer(28f, 0f);
        Game.Play("hold D 0.7", "E", "hold A 0.7", "hold D 0.7");
        Assert.False(exit.interactionHint.activeSelf);
        // Only 1.4 s of walking separate the two E presses, so the 2.5 s wait would fall short of
        // the 2.9 s the first test needs if the second press had restarted the countdown; MainMenu
        // here shows the first press's timer kept running.
        Game.Play("E", "wait 2.5");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
