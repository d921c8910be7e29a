using UnityEngine;
using Xunit;

/// <summary>
/// Job 17: pickups, through the physics.
/// </summary>
public class PickupTests
{
    [Fact]
    public void WalkingOntoAPickupPutsItInThePockets()
    {
        var floor = new GameObject("Floor").AddComponent<BoxCollider2D>();
        floor.size = new Vector2(20f, 1f);
        floor.offset = new Vector2(0f, -0.5f);
        var player = new GameObject("Player") { tag = "Player" };
        var body = player.AddComponent<Rigidbody2D>();
        player.AddComponent<CapsuleCollider2D>().offset = new Vector2(0f, 0.5f);
        var pockets = player.AddComponent<PocketLightSystem>();
        var pickup = new GameObject("Rope");
        pickup.transform.position = new Vector3(2f, 0f, 0f);
        pickup.AddComponent<BoxCollider2D>().isTrigger = true;
        pickup.AddComponent<ItemPickup>().itemType = ItemPickup.ItemType.Rope;

        body.linearVelocity = new Vector2(2f, 0f);
        Host.RunSeconds(1f);

        Assert.Equal(1, pockets.ropeCount);
        Assert.False(pickup);
        Assert.Equal(0f, player.transform.position.y, 3);
    }
}
