/*
 * Drives a 2D player character each frame from keyboard input. It handles ground detection,
 * walking and jumping, and a crawl state that swaps the capsule collider between vertical and
 * horizontal shapes. It also finds ledges and runs a grab-then-climb sequence through coroutines,
 * tracks fall height for damage, and shows a held light item whose sprite and two URP 2D lights
 * follow per-item profiles with Perlin-noise flicker. Update works in a fixed order: ground check,
 * box-push collision, fall height, crawl state, then climbing, which returns early, and finally
 * velocity, jump, ledge search and animator parameters. Facing is kept in the sign of
 * playerVisuals' x scale, and the collider offset is mirrored from it whenever crawl state or
 * facing changes. LateUpdate reapplies the flickering light values after movement.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

public class PlayerMovement : MonoBehaviour
{
    [Header("Настройки перетаскивания ящиков")]
    [SerializeField] private bool _isPushingBox = false;
    /// <summary>
    /// Read by Update to ignore collision with the pushed box, and to end the push when the ground
    /// check lands on this box.
    /// </summary>
    [HideInInspector] public PushableBox currentBox;
    /// <summary>
    /// The box collider currently excluded from collision with the player. Non-null means
    /// IgnoreCollision(true) is in effect, so Update does not repeat it and the property setter
    /// knows what to undo.
    /// </summary>
    private Collider2D lastIgnoredBoxCollider;

    [Header("Настройки движения")]
    public float moveSpeed = 2.22f;
    public float crawlSpeed = 1.75f;
    public float jumpForce = 4f;
    /// <summary>
    /// Fraction of the speed-scaled rate at which airborne horizontal velocity may approach the
    /// input target each frame; 0 keeps the launch velocity and 1 steers fastest.
    /// </summary>
    [Range(0f, 1f)] public float airControl = 0.55f;
    public float pushSpeed = 1f;

    [Header("Проверка земли")]
    public float groundCheckDistance = 0.5f;
    public LayerMask whatIsGround;

    [Header("Настройки урона от падения")]
    public float minFallHeight = 4f;
    public float damagePerUnitHeight = 15f;

    [Header("Анимация и Разворот")]
    public Transform playerVisuals;
    [Header("Костыли для Анимации")]
    public string airStateName = "Jump";

    [Header("Смещение Спрайта")]
    public Vector3 standingVisualsOffset = Vector3.zero;
    public Vector3 crawlingVisualsOffset = Vector3.zero;

    [Header("Настройки Карабканья (Зона детекции)")]
    public Vector2 climbZoneSize = new Vector2(0.6f, 1.5f);
    public Vector2 climbZoneOffset = new Vector2(0.5f, 1.0f);
    /// <summary>
    /// Hang position relative to the ledge corner: x back from the wall and y below the top. The x
    /// part is reused to place the climb-up target past the edge.
    /// </summary>
    public Vector2 ledgeSnapOffset = new Vector2(0.3f, 1.0f);
    public float climbDuration = 0.7f;

    [Header("Система Свечи и Отображения Предметов в Руке")]
    public GameObject candleWeapon;
    public bool hasCandle = false;
    [Space(10)]
    public SpriteRenderer handItemSpriteRenderer;
    public Sprite matchSprite;
    public Sprite fatCandleSprite;
    public Sprite waxCandleSprite;
    [Space(5)]
    public Light2D itemLight;
    public Light2D centerMainLight;
    [Space(5)]
    public string currentItem = "None";

    [System.Serializable]
    public struct LightProfile
    {
        [Header("=== СВЕТ НА РУКЕ (HandSlot) ===")]
        public Color handColor;
        [Range(0f, 5f)] public float handIntensity;
        public float handInnerRadius;
        public float handOuterRadius;

        [Header("=== ОСНОВНОЙ СВЕТ (В центре персонажа) ===")]
        public Color mainColor;
        [Range(0f, 10f)] public float mainIntensity;
        public float mainInnerRadius;
        public float mainOuterRadius;

        [Header("=== НАСТРОЙКИ МЕРЦАНИЯ ===")]
        public bool enableFlicker;
        [Range(0f, 30f)] public float flickerSpeed;
        [Range(0f, 1f)] public float flickerAmount;
    }

    [Header("ЖИВАЯ НАСТРОЙКА СВЕТА ИЗ РЕДАКТОРА")]
    public LightProfile matchLightSettings;
    public LightProfile fatCandleLightSettings;
    public LightProfile waxCandleLightSettings;

    [Header("Настройки Стоячего Коллайдера (Vertical)")]
    public Vector2 standingColliderSize = new Vector2(0.9f, 2.2f);
    public Vector2 standingColliderOffset = new Vector2(0.05f, 1.1f);

    [Header("Настройки Лежачего Коллайдера (Horizontal)")]
    public Vector2 crawlingColliderSize = new Vector2(2.2f, 0.9f);
    public Vector2 crawlingColliderOffset = new Vector2(0.05f, 0.45f);

    [Header("Интеграция с UI")]
    public PlayerThoughts thoughtsSystem;

    private Rigidbody2D rb;
    private CapsuleCollider2D playerCollider;
    private bool grounded;
    private Transform groundCheck;
    private Animator animator;

    private bool isClimbing = false;
    private bool isClimbingUp = false;
    private Vector2 ledgeClimbTargetPos;
    /// <summary>
    /// Counted down in Update and set to 0.5 s after a drop or a finished climb, so CheckForLedge
    /// cannot grab the same ledge again at once.
    /// </summary>
    private float ledgeGrabCooldownTimer = 0f;
    /// <summary>
    /// Reset at each grab. Climb and drop input are ignored until it passes 0.15 s, which is also
    /// longer than the 0.1 s snap onto the ledge.
    /// </summary>
    private float timeSpentClimbing = 0f;

    private bool isCrawling = false;
    /// <summary>
    /// Latched crawl from the C key. isCrawling is the effective state, combining this latch, a
    /// held Ctrl key and the headroom check.
    /// </summary>
    private bool isCrawlToggled = false;
    private bool isDead = false;

    /// <summary>
    /// Highest y reached since leaving the ground, raised while rising so a jump is measured from
    /// its apex.
    /// </summary>
    private float highestYDuringFall = 0f;
    private bool isTrackingFallHeight = false;
    private Vector3 originalVisualsScale;
    private ContactFilter2D groundFilter;
    /// <summary>
    /// Rigidbody of the climbed ledge's collider, made Kinematic during a hang or climb. Every exit
    /// path (climb end, drop, damage, death) sets it back to Dynamic and clears it.
    /// </summary>
    private Rigidbody2D climbedBoxRigidbody;
    /// <summary>
    /// Alternates between 1 and 2 on each hit, so consecutive hits select different "hitID" values.
    /// </summary>
    private int hitAnimationTracker = 1;
    /// <summary>
    /// Reused result buffer for CanStandUp's overlap query; at most five colliders are reported.
    /// </summary>
    private readonly Collider2D[] ceilingHits = new Collider2D[5];

    public bool isPushingBox
    {
        get { return _isPushingBox; }
        // Clearing the flag undoes the collision ignore for the remembered box; setting it does
        // nothing more, because Update applies the ignore on its next frame.
        set
        {
            _isPushingBox = value;
            if (!_isPushingBox && lastIgnoredBoxCollider != null)
            {
                Physics2D.IgnoreCollision(playerCollider, lastIgnoredBoxCollider, false);
                lastIgnoredBoxCollider = null;
            }
        }
    }

    public bool IsGrounded => grounded;
    public bool IsClimbing => isClimbing || isClimbingUp;
    public bool IsCrawling => isCrawling;
    public bool IsDead => isDead;
    /// <summary>
    /// Attacks require solid ground and a normal standing pose: no hanging, climbing, crawling or
    /// death.
    /// </summary>
    public bool CanAttack => grounded && !isClimbing && !isClimbingUp && !isCrawling && !isDead;
    public bool IsPushingBox => _isPushingBox;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        playerCollider = GetComponent<CapsuleCollider2D>();
        groundCheck = transform.Find("GroundCheck");
        animator = GetComponentInChildren<Animator>();
        // Restricts CanStandUp's overlap to the whatIsGround layers.
        groundFilter.SetLayerMask(whatIsGround);
        groundFilter.useLayerMask = true;

        // Загружаем значения визуала
        if (playerVisuals != null) originalVisualsScale = playerVisuals.localScale;
        else originalVisualsScale = new Vector3(0.32f, 0.32f, 0.32f);

        // ЯВНЫЙ СБРОС И ИНИЦИАЛИЗАЦИЯ СОСТОЯНИЯ ПРИСЕДАНИЯ НА СТАРТЕ
        isCrawling = false;
        isCrawlToggled = false;
        // Set directly rather than through ChangeHeldItem's early exits, this call builds the
        // standing collider regardless of the crawl state Update would compute.
        UpdateColliderState(isCrawling); // Устанавливаем стоячий коллайдер и стоячее смещение

        // Вызываем изменение предмета на старте вместо прямого включения
        ChangeHeldItem(currentItem);
    }

    /// <summary>
    /// Per-frame driver; the order of its stages matters, because later steps read flags that
    /// earlier steps set in the same frame.
    /// </summary>
    void Update()
    {
        // ==========================================
        // ТЕСТОВЫЕ КЛАВИШИ (Работают только пока персонаж жив)
        // ==========================================
        if (Keyboard.current != null && !isDead)
        {
            if (Keyboard.current.hKey.wasPressedThisFrame)
            {
                TakeDamage(15f);
            }
            if (Keyboard.current.kKey.wasPressedThisFrame)
            {
                Die();
            }
        }

        // БЛОКИРОВКА ВВОДА В СЛУЧАЕ СМЕРТИ
        if (isDead)
        {
            // Once dead, the body stays Static from Die and nothing below runs, including animator
            // updates from HandleVisuals.
            return;
        }

        if (ledgeGrabCooldownTimer > 0f)
        {
            ledgeGrabCooldownTimer -= Time.deltaTime;
        }

        // A thin 0.15 x 0.02 box swept down from GroundCheck. groundCheck comes from
        // transform.Find in Start, so that child must exist.
        RaycastHit2D groundHit = Physics2D.BoxCast(
            groundCheck.position,
            new Vector2(0.15f, 0.02f),
            0f,
            Vector2.down,
            groundCheckDistance,
            whatIsGround
        );
        grounded = groundHit.collider != null;

        // Standing on top of the box being pushed ends the push; the setter then restores
        // collision with it.
        if (grounded && isPushingBox && currentBox != null)
        {
            if (groundHit.collider.gameObject == currentBox.gameObject)
            {
                isPushingBox = false;
            }
        }

        // The pushed box's collider is ignored once per push, so the player can overlap it while
        // pushing.
        if (isPushingBox && currentBox != null && lastIgnoredBoxCollider == null)
        {
            Collider2D boxCol = currentBox.GetComponent<Collider2D>();
            if (boxCol != null)
            {
                lastIgnoredBoxCollider = boxCol;
                Physics2D.IgnoreCollision(playerCollider, boxCol, true);
            }
        }

        // ==========================================
        // ЛОГИКА УЧЕТА ВЫСОТЫ ПАДЕНИЯ
        // ==========================================
        if (isClimbing || isClimbingUp)
        {
            // Hanging or climbing stops tracking, so a fall is measured again from wherever the
            // climb ends.
            isTrackingFallHeight = false;
        }
        else if (!grounded)
        {
            if (!isTrackingFallHeight)
            {
                // The first airborne frame seeds the height; it is then raised while the player
                // still rises.
                highestYDuringFall = transform.position.y;
                isTrackingFallHeight = true;
            }

            if (transform.position.y > highestYDuringFall)
            {
                highestYDuringFall = transform.position.y;
            }
        }
        else
        {
            if (isTrackingFallHeight)
            {
                // Landing is only settled once vertical speed is at most 0.1. Touching ground
                // while still moving up, such as rising past a step, keeps tracking on.
                if (rb.linearVelocity.y <= 0.1f)
                {
                    float fallDist = highestYDuringFall - transform.position.y;
                    if (fallDist > minFallHeight)
                    {
                        float damageAmount = (fallDist - minFallHeight) * damagePerUnitHeight;
                        // Damage of 0.5 or less is ignored; e.g. a 4.02 drop gives 0.02 * 15 = 0.3
                        // and no hit.
                        if (damageAmount > 0.5f)
                        {
                            TakeDamage(damageAmount);
                        }
                    }
                    isTrackingFallHeight = false;
                }
            }
        }

        // ==========================================
        // ЛОГИКА ДВИЖЕНИЯ
        // ==========================================
        float xInput = 0f;
        // Saved so the collider is rebuilt only when the crawl state actually changes this frame.
        bool previousCrawlingState = isCrawling;

        if (Keyboard.current != null)
        {
            // Right wins when both directions are held.
            if (Keyboard.current.dKey.isPressed || Keyboard.current.rightArrowKey.isPressed)
                xInput = 1f;
            else if (Keyboard.current.aKey.isPressed || Keyboard.current.leftArrowKey.isPressed)
                xInput = -1f;

            // Item keys are ignored while hanging or climbing.
            if (!isClimbing && !isClimbingUp)
            {
                if (Keyboard.current.digit1Key.wasPressedThisFrame)
                {
                    ToggleHandItem("Match");
                }
                if (Keyboard.current.digit2Key.wasPressedThisFrame)
                {
                    ToggleHandItem("FatCandle");
                }
                if (Keyboard.current.digit3Key.wasPressedThisFrame)
                {
                    ToggleHandItem("WaxCandle");
                }
            }

            // C always latches crawl, but unlatches only when there is room to stand.
            if (Keyboard.current.cKey.wasPressedThisFrame)
            {
                if (!isCrawlToggled)
                {
                    isCrawlToggled = true;
                }
                else
                {
                    if (CanStandUp())
                    {
                        isCrawlToggled = false;
                    }
                }
            }

            if (Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                // Clearing the latch here, before isCrawling is recomputed below, lets the same
                // space press stand the player up and then pass the jump check later in this
                // frame, provided Ctrl is not held.
                if (CanStandUp() && !isClimbing && !isClimbingUp)
                {
                    isCrawlToggled = false;
                }
            }

            if (grounded && !isClimbing && !isClimbingUp)
            {
                bool shouldCrawl = Keyboard.current.leftCtrlKey.isPressed || isCrawlToggled;
                if (isCrawling && !shouldCrawl)
                {
                    // With neither Ctrl nor the latch active but no headroom, the player keeps
                    // crawling until the ceiling clears.
                    if (!CanStandUp())
                    {
                        isCrawling = true;
                    }
                    else
                    {
                        isCrawling = shouldCrawl;
                    }
                }
                else
                {
                    isCrawling = shouldCrawl;
                }
            }
            else
            {
                // In the air, the standing shape comes back and the latch clears whenever there is
                // headroom, so crawling off an edge ends crawl.
                if (CanStandUp() && !isClimbing && !isClimbingUp)
                {
                    isCrawling = false;
                    isCrawlToggled = false;
                }
            }

            // Pushing forces the standing state, overriding everything above.
            if (isPushingBox)
            {
                isCrawling = false;
                isCrawlToggled = false;
            }
        }

        if (isCrawling != previousCrawlingState)
        {
            UpdateColliderState(isCrawling);
        }

        if (isClimbing || isClimbingUp)
        {
            // While Kinematic, velocity is held at zero and position comes only from the snap and
            // climb coroutines.
            rb.linearVelocity = Vector2.zero;
            timeSpentClimbing += Time.deltaTime;

            // Only the hanging stage takes input: up, W or space climbs, down or S drops.
            if (isClimbing && !isClimbingUp && Keyboard.current != null && timeSpentClimbing > 0.15f)
            {
                if (Keyboard.current.wKey.wasPressedThisFrame || Keyboard.current.upArrowKey.wasPressedThisFrame || Keyboard.current.spaceKey.wasPressedThisFrame)
                {
                    StartCoroutine(ClimbSequence());
                }
                else if (Keyboard.current.sKey.wasPressedThisFrame || Keyboard.current.downArrowKey.wasPressedThisFrame)
                {
                    DropFromLedge();
                }
            }

            HandleVisuals(xInput);
            // Hanging and climbing skip walking, jumping and the ledge search.
            return;
        }

        // Pushing overrides both walk and crawl speed.
        float currentSpeed = isCrawling ? crawlSpeed : moveSpeed;
        if (isPushingBox)
        {
            currentSpeed = pushSpeed;
        }

        if (grounded)
        {
            // On the ground, horizontal velocity is set outright each frame, with no acceleration.
            rb.linearVelocity = new Vector2(xInput * currentSpeed, rb.linearVelocity.y);
        }
        else
        {
            float targetVelocityX = xInput * currentSpeed;
            // Per-frame step size; e.g. walk 2.22, airControl 0.55 at 60 fps gives 2.22 * 0.55 *
            // (1/60) * 10 ≈ 0.2, so reaching full speed from rest takes about 11 frames.
            float airControlFactor = currentSpeed * airControl * Time.deltaTime * 10f;
            float newVelocityX = Mathf.MoveTowards(rb.linearVelocity.x, targetVelocityX, airControlFactor);
            rb.linearVelocity = new Vector2(newVelocityX, rb.linearVelocity.y);
        }

        // A jump replaces vertical velocity with jumpForce, but only when standing, with headroom
        // and not pushing.
        if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame && grounded && !isCrawling)
        {
            if (CanStandUp() && !isPushingBox)
            {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            }
        }

        // Ledges are searched only while airborne.
        if (!grounded)
        {
            CheckForLedge();
        }

        HandleVisuals(xInput);
    }

    /// <summary>
    /// Mirrors the whole object by negating the root x scale; does nothing while pushing.
    /// </summary>
    void Flip()
    {
        if (isPushingBox) return;
        Vector3 localScale = transform.localScale;
        localScale.x *= -1f;
        transform.localScale = localScale;
    }

    /// <summary>
    /// Runs after Update, so the flickering light values are recomputed every frame after movement.
    /// </summary>
    void LateUpdate()
    {
        if (candleWeapon != null)
        {
            candleWeapon.SetActive(hasCandle);
        }

        UpdateActiveLightSettings();
    }

    /// <summary>
    /// Asks the pocket light system, found on this object or a child, to ignite the matching light
    /// type. The held item changes only if that call returns true. Choosing the item already held
    /// does nothing, and without a PocketLightSystem no key has an effect.
    /// </summary>
    private void ToggleHandItem(string itemType)
    {
        if (currentItem == itemType) return;

        PocketLightSystem pls = GetComponent<PocketLightSystem>();
        if (pls == null) pls = GetComponentInChildren<PocketLightSystem>();

        PlayerThoughts thoughts = GetComponent<PlayerThoughts>();
        if (thoughts == null) thoughts = GetComponentInChildren<PlayerThoughts>();

        if (pls != null)
        {
            PocketLightSystem.LightType targetLight = PocketLightSystem.LightType.None;
            if (itemType == "Match") targetLight = PocketLightSystem.LightType.Match;
            else if (itemType == "FatCandle") targetLight = PocketLightSystem.LightType.FatCandle;
            else if (itemType == "WaxCandle") targetLight = PocketLightSystem.LightType.WaxCandle;

            if (pls.TriggerIgnitionFromMovement(targetLight, thoughts))
            {
                ChangeHeldItem(itemType);
            }
        }
    }

    /// <summary>
    /// Sets the held item, hasCandle, the hand sprite and both lights; ignored after death.
    /// hasCandle is updated even when no sprite renderer is assigned.
    /// </summary>
    public void ChangeHeldItem(string itemType)
    {
        if (isDead) return;

        currentItem = itemType;

        if (itemType != "None")
        {
            hasCandle = true;
        }
        else
        {
            hasCandle = false;
        }

        if (handItemSpriteRenderer == null) return;

        if (itemType == "None")
        {
            handItemSpriteRenderer.gameObject.SetActive(false);
            if (itemLight != null) itemLight.enabled = false;
            if (centerMainLight != null) centerMainLight.enabled = false;
        }
        else
        {
            handItemSpriteRenderer.gameObject.SetActive(true);
            if (itemLight != null) itemLight.enabled = true;
            if (centerMainLight != null) centerMainLight.enabled = true;

            if (itemType == "Match")
            {
                handItemSpriteRenderer.sprite = matchSprite;
            }
            else if (itemType == "FatCandle")
            {
                handItemSpriteRenderer.sprite = fatCandleSprite;
            }
            else if (itemType == "WaxCandle")
            {
                handItemSpriteRenderer.sprite = waxCandleSprite;
            }

            // Applies the profile at once, so the first frame with the item does not show stale
            // light values.
            UpdateActiveLightSettings();
        }
    }

    private void UpdateActiveLightSettings()
    {
        // Leaves the lights as they are for "None"; ChangeHeldItem has already disabled them.
        if (currentItem == "None") return;

        LightProfile activeProfile;
        if (currentItem == "Match") activeProfile = matchLightSettings;
        else if (currentItem == "FatCandle") activeProfile = fatCandleLightSettings;
        else if (currentItem == "WaxCandle") activeProfile = waxCandleLightSettings;
        else return;

        // Perlin noise is roughly 0..1; e.g. noise 0.8 with the match's amount 0.35 gives a
        // multiplier of 1 + 0.3 * 0.35 = 1.105.
        float noise = Mathf.PerlinNoise(Time.time * activeProfile.flickerSpeed, 0f);
        float flickerMultiplier = 1.0f;

        if (activeProfile.enableFlicker)
        {
            flickerMultiplier = 1.0f + ((noise - 0.5f) * activeProfile.flickerAmount);
        }

        // Only enabled lights are touched, so a disabled light keeps its last values.
        if (itemLight != null && itemLight.enabled)
        {
            itemLight.color = activeProfile.handColor;
            // The clamp keeps a large flicker amount from driving intensity negative.
            itemLight.intensity = Mathf.Max(0f, activeProfile.handIntensity * flickerMultiplier);
            itemLight.pointLightInnerRadius = activeProfile.handInnerRadius;
            itemLight.pointLightOuterRadius = activeProfile.handOuterRadius;
        }

        if (centerMainLight != null && centerMainLight.enabled)
        {
            centerMainLight.color = activeProfile.mainColor;
            centerMainLight.intensity = Mathf.Max(0f, activeProfile.mainIntensity * flickerMultiplier);
            centerMainLight.pointLightInnerRadius = activeProfile.mainInnerRadius;
            centerMainLight.pointLightOuterRadius = activeProfile.mainOuterRadius;
        }
    }

    /// <summary>
    /// Editor callback that fills a profile with defaults when its hand colour is fully transparent
    /// or black. A default Color is (0,0,0,0), so fresh profiles get filled, and setting a hand
    /// colour to black in the inspector resets that whole profile.
    /// </summary>
    void OnValidate()
    {
        if (matchLightSettings.handColor.a == 0f || matchLightSettings.handColor == Color.black)
        {
            matchLightSettings.handColor = new Color(1f, 0.48f, 0.18f, 1f);
            matchLightSettings.handIntensity = 0.05f;
            matchLightSettings.handInnerRadius = 0f;
            matchLightSettings.handOuterRadius = 0.3f;
            matchLightSettings.mainColor = new Color(1f, 0.48f, 0.18f, 1f);
            matchLightSettings.mainIntensity = 0.7f;
            matchLightSettings.mainInnerRadius = 0.1f;
            matchLightSettings.mainOuterRadius = 1.9f;
            matchLightSettings.enableFlicker = true;
            matchLightSettings.flickerSpeed = 16f;
            matchLightSettings.flickerAmount = 0.35f;
        }

        if (fatCandleLightSettings.handColor.a == 0f || fatCandleLightSettings.handColor == Color.black)
        {
            fatCandleLightSettings.handColor = new Color(1f, 0.6f, 0.25f, 1f);
            fatCandleLightSettings.handIntensity = 0.05f;
            fatCandleLightSettings.handInnerRadius = 0f;
            fatCandleLightSettings.handOuterRadius = 0.4f;
            fatCandleLightSettings.mainColor = new Color(1f, 0.6f, 0.25f, 1f);
            fatCandleLightSettings.mainIntensity = 1.1f;
            fatCandleLightSettings.mainInnerRadius = 0.3f;
            fatCandleLightSettings.mainOuterRadius = 3.4f;
            fatCandleLightSettings.enableFlicker = true;
            fatCandleLightSettings.flickerSpeed = 8f;
            fatCandleLightSettings.flickerAmount = 0.18f;
        }

        if (waxCandleLightSettings.handColor.a == 0f || waxCandleLightSettings.handColor == Color.black)
        {
            waxCandleLightSettings.handColor = new Color(0.96f, 0.68f, 0.48f, 1f);
            waxCandleLightSettings.handIntensity = 0.05f;
            waxCandleLightSettings.handInnerRadius = 0f;
            waxCandleLightSettings.handOuterRadius = 0.5f;
            waxCandleLightSettings.mainColor = new Color(0.96f, 0.68f, 0.48f, 1f);
            waxCandleLightSettings.mainIntensity = 1.6f;
            waxCandleLightSettings.mainInnerRadius = 0.6f;
            waxCandleLightSettings.mainOuterRadius = 5.0f;
            waxCandleLightSettings.enableFlicker = true;
            waxCandleLightSettings.flickerSpeed = 4.5f;
            waxCandleLightSettings.flickerAmount = 0.07f;
        }
    }

    /// <summary>
    /// Checks the band between the crawling collider's top and the standing collider's top for
    /// ground-layer colliders that belong to something other than this player. Default trace: tops
    /// 0.9 and 2.2 give a gap of 1.3, a box centred 1.6 above the pivot, 0.81 wide and 1.25 tall,
    /// spanning 0.975 to 2.225.
    /// </summary>
    private bool CanStandUp()
    {
        float crawlTopLocal = crawlingColliderOffset.y + (crawlingColliderSize.y / 2f);
        float standTopLocal = standingColliderOffset.y + (standingColliderSize.y / 2f);
        float gap = standTopLocal - crawlTopLocal;

        // A standing shape no taller than the crawling one can always stand.
        if (gap <= 0f) return true;

        Vector2 checkPos = new Vector2(
            transform.position.x + standingColliderOffset.x,
            transform.position.y + crawlTopLocal + (gap / 2f) + 0.05f
        );

        Vector2 checkSize = new Vector2(
            standingColliderSize.x * 0.9f,
            gap - 0.05f
        );

        int count = Physics2D.OverlapBox(
            checkPos,
            checkSize,
            0f,
            groundFilter,
            ceilingHits
        );

        for (int i = 0; i < count; i++)
        {
            Collider2D hit = ceilingHits[i];
            if (hit != null)
            {
                // The player's own colliders and its children's are skipped.
                if (hit.transform != transform && !hit.transform.IsChildOf(transform))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Applies the standing or crawling capsule and the matching sprite offset. The collider's x
    /// offset is mirrored by the facing sign, so it must be recalled whenever facing changes.
    /// </summary>
    private void UpdateColliderState(bool crawling)
    {
        if (playerCollider == null) return;

        if (transform.localScale != Vector3.one)
        {
            // Root scale is forced to one, so facing is carried only by playerVisuals and the
            // collider is never mirrored twice.
            transform.localScale = Vector3.one;
        }

        // КРИТИЧЕСКИЙ ФИЗИКА-КОНТРОЛЬ: Получаем направление игрока (1 = вправо, -1 = влево)
        float facingDirection = 1f;
        if (playerVisuals != null)
        {
            facingDirection = Mathf.Sign(playerVisuals.localScale.x);
        }

        if (crawling)
        {
            playerCollider.direction = CapsuleDirection2D.Horizontal;
            playerCollider.size = crawlingColliderSize;
            // Умножаем X смещения коллайдера на направление игрока, чтобы он никогда не прилипал к спине!
            playerCollider.offset = new Vector2(crawlingColliderOffset.x * facingDirection, crawlingColliderOffset.y);
        }
        else
        {
            playerCollider.direction = CapsuleDirection2D.Vertical;
            playerCollider.size = standingColliderSize;
            // Умножаем X смещения коллайдера на направление игрока
            playerCollider.offset = new Vector2(standingColliderOffset.x * facingDirection, standingColliderOffset.y);

            if (playerVisuals != null)
            {
                // Returning to standing also clears any rotation on the visuals.
                playerVisuals.localRotation = Quaternion.identity;
            }
        }

        if (playerVisuals != null)
        {
            // Применяем соответствующее смещение спрайта
            playerVisuals.localPosition = crawling ? crawlingVisualsOffset : standingVisualsOffset;
        }
    }

    /// <summary>
    /// Parameterless overload with a default of 10 damage.
    /// </summary>
    public void TakeDamage()
    {
        TakeDamage(10f);
    }

    /// <summary>
    /// A hit releases any grabbed box, cancels a hang or climb and makes the body Dynamic. It then
    /// plays an alternating hit animation and passes the amount to PlayerSurvival on this object.
    /// Death is not decided here.
    /// </summary>
    public void TakeDamage(float amount)
    {
        if (isDead) return;

        if (isPushingBox && currentBox != null)
        {
            currentBox.SetGrabbed(false);
        }

        if (climbedBoxRigidbody != null)
        {
            climbedBoxRigidbody.bodyType = RigidbodyType2D.Dynamic;
            climbedBoxRigidbody = null;
        }

        isClimbing = false;
        isClimbingUp = false;
        // Dynamic again, so a hit while hanging drops the player; the climb coroutine stops
        // because isClimbingUp is now false.
        rb.bodyType = RigidbodyType2D.Dynamic;

        if (animator != null)
        {
            animator.SetInteger("hitID", hitAnimationTracker);
            animator.SetTrigger("Hit");
            hitAnimationTracker = (hitAnimationTracker == 1) ? 2 : 1;
        }

        PlayerSurvival survival = GetComponent<PlayerSurvival>();
        if (survival != null)
        {
            survival.ApplyDamageFromAttack(amount);
        }
    }

    /// <summary>
    /// A second call returns at the first check. The Static body freezes the player in place, and
    /// Update's early return blocks further input.
    /// </summary>
    public void Die()
    {
        if (isDead) return;

        isDead = true;
        isClimbing = false;
        isClimbingUp = false;
        isCrawling = false;
        isCrawlToggled = false;

        if (climbedBoxRigidbody != null)
        {
            climbedBoxRigidbody.bodyType = RigidbodyType2D.Dynamic;
            climbedBoxRigidbody = null;
        }

        rb.bodyType = RigidbodyType2D.Static;

        if (animator != null)
        {
            animator.SetBool("isDead", true);
        }

        // ==========================================
        // НАДЕЖНЫЙ ПОИСК КОНТРОЛЛЕРА ЭКРАНА СМЕРТИ
        // ==========================================
        DeathScreenController ds = UnityEngine.Object.FindAnyObjectByType<DeathScreenController>();
        // The death screen is optional; without one, only the animator and physics change.
        if (ds != null)
        {
            ds.StartDeathSequence();
        }
    }

    /// <summary>
    /// Lets go of a ledge: body and climbed box back to Dynamic, a 0.5 s regrab cooldown and a
    /// small downward push of -1.5 to leave the grab zone.
    /// </summary>
    private void DropFromLedge()
    {
        isClimbing = false;
        isClimbingUp = false;
        rb.bodyType = RigidbodyType2D.Dynamic;
        ledgeGrabCooldownTimer = 0.5f;
        rb.linearVelocity = new Vector2(rb.linearVelocity.x, -1.5f);

        if (climbedBoxRigidbody != null)
        {
            climbedBoxRigidbody.bodyType = RigidbodyType2D.Dynamic;
            climbedBoxRigidbody = null;
        }

        if (animator != null && !string.IsNullOrEmpty(airStateName))
        {
            // Playing the state directly shows the air pose at once, without waiting for a
            // transition.
            animator.Play(airStateName);
        }
    }

    /// <summary>
    /// Finds a ledge in two steps. A thin box as tall as the climb zone is swept forward from the
    /// player's x at the zone's centre height until it meets a wall. A ray is then cast down from
    /// just inside that wall, from above the zone top, to find the wall's upper surface. Defaults:
    /// a sweep of 0.5 + 0.3 = 0.8 and a ray from 1.95 above the pivot, 1.8 long.
    /// </summary>
    private void CheckForLedge()
    {
        if (isClimbing || isClimbingUp || ledgeGrabCooldownTimer > 0f || isPushingBox) return;

        float direction = playerVisuals != null
            ? Mathf.Sign(playerVisuals.localScale.x)
            : Mathf.Sign(transform.localScale.x);

        Vector2 forwardDir = new Vector2(direction, 0);
        Vector2 zoneCenter = (Vector2)transform.position + new Vector2(climbZoneOffset.x * direction, climbZoneOffset.y);

        float zoneBottom = zoneCenter.y - (climbZoneSize.y / 2f);
        float zoneTop = zoneCenter.y + (climbZoneSize.y / 2f);

        Vector2 nearRayOrigin = new Vector2(transform.position.x, zoneCenter.y);
        Vector2 boxSize = new Vector2(0.02f, climbZoneSize.y);
        float boxCastDistance = climbZoneOffset.x + (climbZoneSize.x / 2f);

        RaycastHit2D nearHit = Physics2D.BoxCast(
            nearRayOrigin,
            boxSize,
            0f,
            forwardDir,
            boxCastDistance,
            whatIsGround
        );

        if (nearHit.collider != null)
        {
            Vector2 topRayOrigin = new Vector2(nearHit.point.x + (direction * 0.05f), zoneTop + 0.2f);
            float downRayDistance = climbZoneSize.y + 0.3f;

            RaycastHit2D topHit = Physics2D.Raycast(topRayOrigin, Vector2.down, downRayDistance, whatIsGround);

            if (topHit.collider != null)
            {
                // ЗАЩИТА ОТ КВАДРАТА: Если луч нашел поверхность на максимальной высоте Zone Top,
                // значит встреченная преграда сверху уходит выше границ зоны захвата.
                // Игрок находится под квадратом, а не перед ним! Отменяем схватку.
                if (topHit.point.y >= zoneTop + 0.19f)
                {
                    return;
                }

                Vector2 ledgePoint = new Vector2(nearHit.point.x, topHit.point.y);

                // The found top must lie inside the zone vertically.
                if (ledgePoint.y >= zoneBottom && ledgePoint.y <= zoneTop)
                {
                    // Tops less than 0.4 above the pivot are low steps, not ledges.
                    if (ledgePoint.y - transform.position.y < 0.4f) return;

                    // A point 0.1 past the edge and 0.2 above it must be empty, or there is no
                    // room to climb onto.
                    bool canStand = Physics2D.OverlapPoint(
                        ledgePoint + new Vector2(direction * 0.1f, 0.2f),
                        whatIsGround
                    ) == null;

                    if (canStand)
                    {
                        GrabLedge(ledgePoint, direction, nearHit.collider);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switches to hanging: the body becomes Kinematic, a climbed dynamic box is frozen so it
    /// cannot slide away, and the player snaps to the hang spot. Example: ledge at (5, 3), facing
    /// right, snap (0.3, 1) gives a hang at (4.7, 2.0) and a climb target of (5.3, 3.2).
    /// </summary>
    private void GrabLedge(Vector2 wallPoint, float direction, Collider2D wallCollider)
    {
        isClimbing = true;
        isClimbingUp = false;
        isCrawling = false;
        isCrawlToggled = false;
        timeSpentClimbing = 0f;

        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.linearVelocity = Vector2.zero;

        if (wallCollider != null)
        {
            climbedBoxRigidbody = wallCollider.GetComponent<Rigidbody2D>();
            if (climbedBoxRigidbody != null)
            {
                climbedBoxRigidbody.bodyType = RigidbodyType2D.Kinematic;
                climbedBoxRigidbody.linearVelocity = Vector2.zero;
            }
        }

        float snappedX = wallPoint.x - (direction * ledgeSnapOffset.x);
        float snappedY = wallPoint.y - ledgeSnapOffset.y;
        Vector2 targetSnapPos = new Vector2(snappedX, snappedY);

        StartCoroutine(SmoothSnapToLedge(targetSnapPos));

        ledgeClimbTargetPos = new Vector2(
            wallPoint.x + (direction * ledgeSnapOffset.x),
            wallPoint.y + 0.2f
        );
    }

    /// <summary>
    /// Eases the player to the hang spot over 0.1 s. If the hang ends meanwhile it stops moving the
    /// player, but the loop still runs out its time.
    /// </summary>
    private IEnumerator SmoothSnapToLedge(Vector2 targetPos)
    {
        float elapsed = 0f;
        float duration = 0.1f;
        Vector2 startPos = transform.position;

        while (elapsed < duration)
        {
            if (isClimbing)
            {
                transform.position = Vector2.Lerp(startPos, targetPos, elapsed / duration);
            }
            elapsed += Time.deltaTime;
            yield return null;
        }
        if (isClimbing)
        {
            transform.position = targetPos;
        }
    }

    /// <summary>
    /// Moves from the hang spot to the precomputed target over climbDuration. Vertical progress
    /// follows sin(t * pi / 2) and horizontal progress follows t², so the player rises first and
    /// moves over the edge late; at t = 0.5 it is about 71% up but only 25% across. Finishing
    /// restores Dynamic bodies and starts the 0.5 s regrab cooldown.
    /// </summary>
    private IEnumerator ClimbSequence()
    {
        isClimbingUp = true;
        isClimbing = false;

        if (animator != null)
        {
            animator.SetTrigger("ClimbUp");
        }

        Vector2 startPos = transform.position;
        float elapsed = 0f;

        while (elapsed < climbDuration)
        {
            // Damage, death or a drop clears isClimbingUp and ends the climb where it is.
            if (!isClimbingUp) yield break;
            elapsed += Time.deltaTime;
            float t = elapsed / climbDuration;
            float horizontalProgress = Mathf.Pow(t, 2f);
            float verticalProgress = Mathf.Sin(t * Mathf.PI * 0.5f);
            float currentX = Mathf.Lerp(startPos.x, ledgeClimbTargetPos.x, horizontalProgress);
            float currentY = Mathf.Lerp(startPos.y, ledgeClimbTargetPos.y, verticalProgress);
            transform.position = new Vector2(currentX, currentY);

            yield return null;
        }

        // Snaps exactly to the target, since the last frame's t may stop short of 1.
        transform.position = ledgeClimbTargetPos;

        isClimbing = false;
        isClimbingUp = false;
        rb.bodyType = RigidbodyType2D.Dynamic;

        if (climbedBoxRigidbody != null)
        {
            climbedBoxRigidbody.bodyType = RigidbodyType2D.Dynamic;
            climbedBoxRigidbody = null;
        }

        ledgeGrabCooldownTimer = 0.5f;
    }

    /// <summary>
    /// Pushes state to the animator and turns the character to face its input.
    /// </summary>
    private void HandleVisuals(float moveInput)
    {
        if (animator == null) return;

        bool isMoving = Mathf.Abs(moveInput) > 0.01f;
        animator.SetBool("isMoving", isMoving);

        bool visualGrounded = grounded;
        // During climb-up the animator is told the player is grounded, even though the ground
        // check usually fails mid-climb.
        if (isClimbingUp) visualGrounded = true;
        animator.SetBool("isGrounded", visualGrounded);

        animator.SetFloat("yVelocity", rb.linearVelocity.y);
        animator.SetBool("isClimbing", isClimbing);
        animator.SetBool("isHoldingLight", currentItem != "None");
        animator.SetBool("isCrawling", isCrawling);
        animator.SetBool("isDead", isDead);
        animator.SetBool("isPushingBox", isPushingBox);

        if (isCrawling)
        {
            // Set to 0 while crawling in place and 1 while crawling with input or not crawling at
            // all.
            float speedValue = isMoving ? 1f : 0f;
            animator.SetFloat("CrawlSpeed", speedValue);
        }
        else
        {
            animator.SetFloat("CrawlSpeed", 1f);
        }

        if (playerVisuals != null && !isClimbing && !isClimbingUp && !isDead && !isPushingBox)
        {
            bool facingChanged = false;

            // Facing flips only past a 0.1 input dead zone and only when the current sign
            // disagrees; rebuilding from originalVisualsScale keeps the scale's magnitude.
            if (moveInput > 0.1f && playerVisuals.localScale.x < 0)
            {
                playerVisuals.localScale = originalVisualsScale;
                facingChanged = true;
            }
            else if (moveInput < -0.1f && playerVisuals.localScale.x > 0)
            {
                playerVisuals.localScale = new Vector3(
                    -originalVisualsScale.x,
                    originalVisualsScale.y,
                    originalVisualsScale.z
                );
                facingChanged = true;
            }

            if (facingChanged)
            {
                // The collider's offset is mirrored to the new facing.
                UpdateColliderState(isCrawling);
            }
        }
    }

    /// <summary>
    /// Editor preview: the active capsule in cyan, the climb zone in green, and a yellow line
    /// through the zone's centre showing the span of the downward ledge ray. The real ray is cast
    /// just past the detected wall, from 0.2 above the zone top.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        bool drawingCrawled = Application.isPlaying ? isCrawling : false;
        Vector2 drawSize = drawingCrawled ? crawlingColliderSize : standingColliderSize;

        float drawDirection = 1f;
        if (playerVisuals != null)
        {
            drawDirection = Mathf.Sign(playerVisuals.localScale.x);
        }

        Vector2 offset = drawingCrawled ? crawlingColliderOffset : standingColliderOffset;
        // Зеркалим смещение для Gizmos
        Vector2 mirroredOffset = new Vector2(offset.x * drawDirection, offset.y);

        Gizmos.color = Color.cyan;
        DrawCapsuleGizmo((Vector2)transform.position + mirroredOffset, drawSize, drawingCrawled);

        Gizmos.color = Color.green;
        Vector3 zoneCenter = transform.position + new Vector3(climbZoneOffset.x * drawDirection, climbZoneOffset.y, 0f);
        Gizmos.DrawWireCube(zoneCenter, new Vector3(climbZoneSize.x, climbZoneSize.y, 0f));

        Gizmos.color = Color.yellow;
        float topY = zoneCenter.y + (climbZoneSize.y / 2f);
        Vector3 topRayOrigin = new Vector3(zoneCenter.x, topY, 0f);
        Gizmos.DrawLine(topRayOrigin, topRayOrigin + Vector3.down * climbZoneSize.y);
    }

    /// <summary>
    /// Draws a capsule outline from its bounding size. The radius is half the short side; when that
    /// reaches half the long side, a plain circle is drawn. Standing 0.9 x 2.2 gives radius 0.45
    /// with end centres 0.65 from the middle.
    /// </summary>
    private void DrawCapsuleGizmo(Vector2 center, Vector2 size, bool isHorizontal)
    {
        float radius = isHorizontal ? size.y / 2f : size.x / 2f;
        float height = isHorizontal ? size.x : size.y;

        if (radius >= height / 2f)
        {
            Gizmos.DrawWireSphere(center, radius);
            return;
        }

        if (isHorizontal)
        {
            float offset = height / 2f - radius;
            Vector2 leftCenter = center + Vector2.left * offset;
            Vector2 rightCenter = center + Vector2.right * offset;

            // Angles are counter-clockwise from +x: the left cap sweeps from the top over the left
            // side, the right cap from the bottom over the right side.
            DrawWireArc(leftCenter, radius, 90f, 180f);
            DrawWireArc(rightCenter, radius, -90f, 180f);

            Gizmos.DrawLine(leftCenter + Vector2.up * radius, rightCenter + Vector2.up * radius);
            Gizmos.DrawLine(leftCenter + Vector2.down * radius, rightCenter + Vector2.down * radius);
        }
        else
        {
            float offset = height / 2f - radius;
            Vector2 topCenter = center + Vector2.up * offset;
            Vector2 bottomCenter = center + Vector2.down * offset;

            DrawWireArc(topCenter, radius, 0f, 180f);
            DrawWireArc(bottomCenter, radius, 180f, 180f);

            Gizmos.DrawLine(topCenter + Vector2.left * radius, bottomCenter + Vector2.left * radius);
            Gizmos.DrawLine(topCenter + Vector2.right * radius, bottomCenter + Vector2.right * radius);
        }
    }

    /// <summary>
    /// Draws an arc as ten straight segments, measuring angles in degrees counter-clockwise from
    /// +x.
    /// </summary>
    private void DrawWireArc(Vector2 center, float radius, float startAngle, float sweepAngle)
    {
        int segments = 10;
        float sweepRadians = sweepAngle * Mathf.Deg2Rad;
        float startRadians = startAngle * Mathf.Deg2Rad;

        Vector2 prevPoint = center + new Vector2(Mathf.Cos(startRadians), Mathf.Sin(startRadians)) * radius;

        for (int i = 1; i <= segments; i++)
        {
            float t = (float)i / segments;
            float angle = startRadians + sweepRadians * t;
            Vector2 nextPoint = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;

            Gizmos.DrawLine(prevPoint, nextPoint);
            prevPoint = nextPoint;
        }
    }
}
