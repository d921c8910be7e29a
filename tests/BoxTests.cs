using UnityEngine;
using Xunit;

/// <summary>
/// Job 18: the pushable box.
/// </summary>
public class BoxTests
{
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
        Assert.Equal(box.playerPushSpeed * 59f / 60f, Game.Player.transform.position.x - start, 2);
        Assert.Equal(Game.Player.transform.position.x - start, box.transform.position.x - boxStart, 3);
        Assert.Equal("Push_Hold", Game.Player.GetComponentInChildren<Animator>().playing[0]);
        Assert.True(box.audioSource.isPlaying);
        Assert.Same(box.dragSound, box.audioSource.clip);

        Game.Play("E");
        Assert.False(Game.Movement.isPushingBox);
        Assert.Equal(1f, Game.Movement.pushSpeed);
        Assert.Null(box.GetComponent<FixedJoint2D>());

        Game.Play("E", "H");
        Assert.False(box.isGrabbed);
        Assert.False(Game.Movement.isPushingBox);
    }

    [Fact]
    public void RatsPassThroughTheBoxOnceTheyTouchIt()
    {
        Game.Load("GameLevel");
        var rat = Game.Find<RatAI>("QuietRat");
        rat.enabled = false;
        var ratBody = rat.GetComponent<Rigidbody2D>();
        rat.transform.position = new Vector3(6f, 0f, 0f);
        ratBody.linearVelocity = new Vector2(-2f, 0f);
        Game.Play("wait 1");
        Assert.Equal(4.9f, rat.transform.position.x, 1);

        ratBody.linearVelocity = new Vector2(-2f, 0f);
        Game.Play("wait 1");
        Assert.True(rat.transform.position.x < 3f);
    }
}
