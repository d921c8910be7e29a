/*
 * Builds both scenes in code when the host asks: Register hands two build callbacks to the host in
 * build-index order. Objects are assembled from a few helpers: Place positions in world space,
 * Prop adds a sprite named after the object, Block makes a solid Ground box and Trigger makes a
 * zone rising from the pivot. Each script gets its references by direct field assignment. Layer
 * numbers tie the parts together: the player's ground mask and the rats' obstacle mask use Ground,
 * and combat targets Rats and Destructible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds the game's two scenes in code, each part placed and wired as the inspector would, and adds
/// them to the build list: "MainMenu" at index 0 and the level, "GameLevel", at index 1. Art and
/// sound are blank placeholders that carry only a name.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The level's own layers.
    /// </summary>
    public const int Ground = 6, Rats = 7, Destructible = 8;

    public static void Register()
    {
        // Registration order fixes the build indexes, so MainMenu takes 0, which Main loads, and
        // GameLevel takes 1.
        Host.AddScene("MainMenu", BuildMainMenu);
        Host.AddScene("GameLevel", BuildLevel);
    }

    private static void BuildMainMenu()
    {
        GameObject canvas = Ui("Canvas", null);
        // The same name the level is registered under.
        canvas.AddComponent<MainMenu>().gameplaySceneName = "GameLevel";
        var controller = canvas.AddComponent<MainMenuController>();
        // These names end in Panel, so Describe's panels line shows whichever are active.
        controller.mainMenuPanel = Ui("MainMenuPanel", canvas.transform);
        controller.creditsPanel = Ui("CreditsPanel", canvas.transform);
        controller.settingsPanel = Ui("SettingsPanel", canvas.transform);
    }

    /// <summary>
    /// The hold runs from x -46 to 45 with the floor's top at y 0. The player starts at 0; to the left
    /// lie the chest, the barrel, the pickups, a crate and the quiet rat; to the right the box, a
    /// ledge that starts a stair up to a platform 5.2 high, a low ceiling, the exit hatch and the
    /// aggressive rat.
    /// </summary>
    private static void BuildLevel()
    {
        // Each block stands on its minY, so the stair steps rise 1.3 each and all reach down to
        // the floor.
        Block("Floor", -47f, -1f, 46f, 0f);
        Block("LeftWall", -47f, 0f, -46f, 12f);
        Block("RightWall", 45f, 0f, 46f, 12f);
        Block("Ledge", 9f, 0f, 11f, 1.3f);
        Block("Step", 11f, 0f, 13f, 2.6f);
        Block("UpperStep", 13f, 0f, 15f, 3.9f);
        Block("Platform", 15f, 0f, 17f, 5.2f);
        // The ceiling spans y 1.4 to 3, leaving a gap 1.4 high above the floor.
        Block("LowCeiling", 23f, 1.4f, 27f, 3f);

        GameObject player = BuildPlayer();
        var playerCollider = player.GetComponent<CapsuleCollider2D>();
        var pockets = player.GetComponent<PocketLightSystem>();
        // Each rat needs the player's collider to ignore, so the player is built first.
        BuildRat("QuietRat", -36f, false, playerCollider);
        BuildRat("AggressiveRat", 40f, true, playerCollider);

        GameObject chest = Prop("Chest", -4f, 0f, null);
        Trigger(chest, 2f, 1.5f);
        chest.AddComponent<InteractiveChest>().openedChestSprite = Art("ChestOpened");
        Trigger(Prop("Barrel", -8f, 0f, null), 2f, 2f).gameObject.AddComponent<InteractiveBarrel>();
        // One pickup for each ItemType value from 0 up to Fat, cast back from the int and placed
        // at x -12, -13 and onward to the left.
        for (int i = 0; i <= (int)ItemPickup.ItemType.Fat; i++) Pickup((ItemPickup.ItemType)i, -12f - i, null);

        // Objects under this inactive holder are inactive in the hierarchy, so the host sends them
        // no messages and FindAll skips them; they serve only as the crate's loot templates.
        GameObject prefabs = Place("Prefabs", 0f, -20f, null);
        prefabs.SetActive(false);
        GameObject crate = Prop("Crate", -24f, 0f, null);
        // Destructible is in PlayerCombat's targetLayers, so attacks can reach the crate.
        crate.layer = Destructible;
        crate.AddComponent<BoxCollider2D>().offset = new Vector2(0f, 0.5f);
        var destructible = crate.AddComponent<DestructibleObject>();
        destructible.damageStages = new[] { Art("Crate"), Art("CrateCracked"), Art("CrateSplit") };
        destructible.hitSound = Sound("CrateHit");
        destructible.destroySound = Sound("CrateBreak");
        // Match has dropChance 100 and food 50, both templates taken from the inactive holder.
        destructible.lootTable = new[]
        {
            new DestructibleObject.LootDrop { itemPrefab = Pickup(ItemPickup.ItemType.Match, 0f, prefabs.transform), dropChance = 100f },
            new DestructibleObject.LootDrop { itemPrefab = Pickup(ItemPickup.ItemType.Food, 0f, prefabs.transform), dropChance = 50f }
        };

        GameObject box = Prop("PushableBox", 4f, 0f, null);
        // On the Ground layer the box matches the player's ground mask and the rats' obstacle
        // mask.
        box.layer = Ground;
        box.AddComponent<Rigidbody2D>();
        box.AddComponent<BoxCollider2D>().offset = new Vector2(0f, 0.5f);
        GameObject grabZone = Place("GrabZone", 4f, 0f, box.transform);
        // The grab zone is a child on Ignore Raycast, outside the Ground mask, so its trigger does
        // not count as ground.
        grabZone.layer = LayerMask.NameToLayer("Ignore Raycast");
        Trigger(grabZone, 2.6f, 1.5f);
        var pushable = box.AddComponent<PushableBox>();
        pushable.audioSource = box.AddComponent<AudioSource>();
        pushable.dragSound = Sound("BoxDrag");

        // The canvas is made before the hatch because the victory text is parented to it.
        GameObject canvas = Ui("Canvas_UI", null);
        GameObject hatch = Prop("ExitHatch", 30f, 0f, null);
        Trigger(hatch, 1.5f, 2f);
        var exit = hatch.AddComponent<ExitTrigger>();
        exit.victoryText = Label("VictoryText", canvas.transform, "");
        // The hint is a child of the hatch, not of the canvas.
        exit.interactionHint = Label("HatchHint", hatch.transform, "[E]").gameObject;

        GameObject deckRay = Place("DeckRayLight", 0f, 8f, null);
        // The deck light is tilted 30 degrees and is also handed to the camera below.
        deckRay.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
        deckRay.AddComponent<Light2D>();
        GameObject camera = Place("Main Camera", 0f, 2f, null);
        // Place leaves z at 0, so the camera is moved back to z -10 afterwards.
        camera.transform.position = new Vector3(0f, 2f, -10f);
        var smartCamera = camera.AddComponent<SmartCamera>();
        smartCamera.player = player.transform;
        // The anchors sit at the floor's lower-left corner and the right wall's top, enclosing the
        // whole hold.
        smartCamera.boundsMinAnchor = Place("BoundsMin", -47f, -1f, null).transform;
        smartCamera.boundsMaxAnchor = Place("BoundsMax", 46f, 12f, null).transform;
        smartCamera.deckRayLight = deckRay.transform;
        GameObject sunRay = Place("SunRay", 10f, 8f, null);
        sunRay.AddComponent<Light2D>();
        sunRay.AddComponent<SunRayCompensator>();
        GameObject lamp = Place("Lamp", -8f, 4f, null);
        lamp.AddComponent<Light2D>();
        lamp.AddComponent<LightFlicker>();
        Prop("Hammock", 6f, 4f, null).AddComponent<ShipRocking>();

        BuildHud(canvas.transform, player.GetComponent<PlayerSurvival>(), pockets);
    }

    private static GameObject BuildPlayer()
    {
        GameObject player = Place("Player", 0f, 0f, null);
        player.tag = "Player";
        player.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        player.AddComponent<CapsuleCollider2D>();
        // The pocket light and its flicker start disabled and are handed to PocketLightSystem
        // below.
        var pocketLight = player.AddComponent<Light2D>();
        pocketLight.enabled = false;
        var flicker = player.AddComponent<LightFlicker>();
        flicker.enabled = false;
        Place("GroundCheck", 0f, 0f, player.transform);

        GameObject visuals = Prop("PlayerVisuals", 0f, 0f, player.transform);
        // The player and visuals stand at the origin, so the world positions given to the hand,
        // candle, lights and attack point below equal their offsets from the player.
        visuals.transform.localScale = new Vector3(0.32f, 0.32f, 0.32f);
        var animator = visuals.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "Alex" };
        // With this added after Base Layer, GetLayerIndex("Attack Layer") returns 1 instead of -1.
        animator.layerNames.Add("Attack Layer");
        var hand = Prop("HandItem", 0.35f, 1.1f, visuals.transform).GetComponent<SpriteRenderer>();
        GameObject candle = Prop("Candle", 0.35f, 1.1f, visuals.transform);
        GameObject bubble = Ui("ThoughtBubble", player.transform);
        // Ui sets no position, so the bubble is moved to 2.8 above the player's origin.
        bubble.transform.position = new Vector3(0f, 2.8f, 0f);

        var thoughts = player.AddComponent<PlayerThoughts>();
        thoughts.bubbleContainer = bubble;
        thoughts.textComponent = Label("BubbleText", bubble.transform, "");
        var movement = player.AddComponent<PlayerMovement>();
        // 1 << 6 = 64, a mask of the Ground layer alone, which the blocks and the box use.
        movement.whatIsGround = 1 << Ground;
        movement.playerVisuals = visuals.transform;
        movement.candleWeapon = candle;
        movement.handItemSpriteRenderer = hand;
        movement.matchSprite = Art("Match");
        movement.fatCandleSprite = Art("FatCandle");
        movement.waxCandleSprite = Art("WaxCandle");
        movement.itemLight = Place("HandLight", 0.35f, 1.1f, hand.transform).AddComponent<Light2D>();
        movement.centerMainLight = Place("CenterLight", 0f, 1.1f, player.transform).AddComponent<Light2D>();
        movement.thoughtsSystem = thoughts;
        var pockets = player.AddComponent<PocketLightSystem>();
        pockets.playerLight = pocketLight;
        pockets.flickerScript = flicker;
        player.AddComponent<PlayerSurvival>();
        var combat = player.AddComponent<PlayerCombat>();
        combat.attackPoint = Place("AttackPoint", 0.8f, 0.9f, visuals.transform).transform;
        // (1 << 7) | (1 << 8) = 384, so attacks test the rat and crate layers only.
        combat.targetLayers = (1 << Rats) | (1 << Destructible);
        return player;
    }

    private static void BuildRat(string name, float x, bool aggressive, Collider2D playerCollider)
    {
        GameObject rat = Prop(name, x, 0f, null);
        rat.layer = Rats;
        rat.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        var body = rat.AddComponent<BoxCollider2D>();
        // A 0.8 by 0.4 body raised 0.2 rests its bottom on the rat's pivot at floor level.
        body.size = new Vector2(0.8f, 0.4f);
        body.offset = new Vector2(0f, 0.2f);
        var ai = rat.AddComponent<RatAI>();
        ai.isAggressive = aggressive;
        ai.obstacleLayer = 1 << Ground;
        // Patrol ends lie 2 to either side of the start, so -38 and -34 for the quiet rat, and are
        // children of the rat.
        ai.leftPoint = Place(name + "Left", x - 2f, 0f, rat.transform).transform;
        ai.rightPoint = Place(name + "Right", x + 2f, 0f, rat.transform).transform;
        ai.audioSource = rat.AddComponent<AudioSource>();
        ai.soundWalk = Sound("RatWalk");
        ai.soundRun = Sound("RatRun");
        ai.soundJump = Sound("RatJump");
        ai.soundAttack = Sound("RatAttack");
        ai.soundDamage = Sound("RatSqueak");
        ai.soundDeath = Sound("RatDeath");
        // The level's layer settings keep rats from colliding with the player.
        Physics2D.IgnoreCollision(body, playerCollider, true);
    }

    private static void BuildHud(Transform canvas, PlayerSurvival survival, PocketLightSystem pockets)
    {
        // The HUD elements are parented to the canvas, not to their manager; the burning icon
        // alone sits inside the light container.
        var hud = Ui("SurvivalHUD", canvas).AddComponent<SurvivalUI>();
        hud.playerSurvival = survival;
        hud.playerPockets = pockets;
        hud.healthImage = Icon("HealthIcon", canvas);
        hud.hungerImage = Icon("HungerIcon", canvas);
        hud.thirstImage = Icon("ThirstIcon", canvas);
        hud.fatText = Label("FatText", canvas, "");
        hud.ropeText = Label("RopeText", canvas, "");
        hud.foodText = Label("FoodText", canvas, "");
        hud.bottleImage = Icon("BottleIcon", canvas);

        var lights = Ui("LightHUD", canvas).AddComponent<UIManager>();
        lights.matchesText = Label("MatchesText", canvas, "");
        lights.fatCandleText = Label("FatCandleText", canvas, "");
        lights.waxCandleText = Label("WaxCandleText", canvas, "");
        lights.lightUIContainer = Ui("LightIconContainer", canvas);
        lights.burningIconImage = Icon("BurningIcon", lights.lightUIContainer.transform);
        lights.matchUI = new UIManager.LightUI_Settings { sprite = Art("MatchIcon"), width = 24f, height = 64f };
        lights.fatCandleUI = new UIManager.LightUI_Settings { sprite = Art("FatCandleIcon"), width = 40f, height = 64f };
        lights.waxCandleUI = new UIManager.LightUI_Settings { sprite = Art("WaxCandleIcon"), width = 40f, height = 80f };
        lights.playerInventory = pockets;

        Ui("PauseMenu", canvas).AddComponent<PauseMenu>().pauseMenuPanel = Ui("PausePanel", canvas);

        var death = Ui("DeathScreen", canvas).AddComponent<DeathScreenController>();
        // The oval, text and buttons are children of the death panel, so deactivating the panel
        // hides them with it.
        death.deathCanvasPanel = Ui("DeathPanel", canvas);
        death.darknessOval = Icon("DarknessOval", death.deathCanvasPanel.transform);
        death.darknessOval.color = Color.black;
        death.deathText = Label("DeathText", death.deathCanvasPanel.transform, "");
        death.buttonsGroup = Ui("ButtonsGroup", death.deathCanvasPanel.transform);
    }

    private static GameObject Place(string name, float x, float y, Transform parent)
    {
        var gameObject = new GameObject(name);
        // The parent is set first and the position after it is a world position, so a child lands
        // at the given x, y wherever its parent is.
        gameObject.transform.parent = parent;
        gameObject.transform.position = new Vector3(x, y, 0f);
        return gameObject;
    }

    private static GameObject Prop(string name, float x, float y, Transform parent)
    {
        GameObject gameObject = Place(name, x, y, parent);
        gameObject.AddComponent<SpriteRenderer>().sprite = Art(name);
        return gameObject;
    }

    private static void Block(string name, float minX, float minY, float maxX, float maxY)
    {
        // The object is centred on x but stands on minY; the collider's offset lifts it by half
        // its height, so the ledge's collider, 2 by 1.3 with offset 0.65, fills y 0 to 1.3.
        GameObject block = Prop(name, (minX + maxX) / 2f, minY, null);
        block.layer = Ground;
        var shape = block.AddComponent<BoxCollider2D>();
        shape.size = new Vector2(maxX - minX, maxY - minY);
        shape.offset = new Vector2(0f, (maxY - minY) / 2f);
    }

    private static BoxCollider2D Trigger(GameObject owner, float width, float height)
    {
        var zone = owner.AddComponent<BoxCollider2D>();
        zone.isTrigger = true;
        zone.size = new Vector2(width, height);
        // Offset by half the height, so the zone rises from the owner's pivot on the floor instead
        // of being centred on it.
        zone.offset = new Vector2(0f, height / 2f);
        return zone;
    }

    private static GameObject Pickup(ItemPickup.ItemType type, float x, Transform parent)
    {
        // Named from the type, as in MatchPickup, and that name also names its sprite.
        GameObject item = Prop(type + "Pickup", x, 0f, parent);
        Trigger(item, 0.5f, 0.5f);
        item.AddComponent<ItemPickup>().itemType = type;
        return item;
    }

    private static GameObject Ui(string name, Transform parent)
    {
        // Passing RectTransform to the constructor gives the element a UI rect from the start.
        var element = new GameObject(name, typeof(RectTransform));
        element.transform.parent = parent;
        return element;
    }

    private static Image Icon(string name, Transform parent)
    {
        var image = Ui(name, parent).AddComponent<Image>();
        image.sprite = Art(name);
        return image;
    }

    private static TextMeshProUGUI Label(string name, Transform parent, string text)
    {
        var label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Each call makes a new asset that carries only the name, so two calls with one name give two
    /// distinct objects.
    /// </summary>
    private static Sprite Art(string name) => new Sprite { name = name };

    private static AudioClip Sound(string name) => new AudioClip { name = name };
}
