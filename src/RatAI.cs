/*
 * Drives a 2D enemy with a Rigidbody2D through the RatState machine. Each frame, Update picks a
 * state and then moves the rat by setting its horizontal velocity. Update gives priority to a dead
 * or absent player, ledge back-off, panic override and the attack sequence, and each of these
 * returns early. Otherwise distance, vertical gap and the player's pocket light choose between
 * forced flee, rest, stalk, chase and roam, and a switch then calls the matching movement method.
 * Movement methods write currentDirection, and the obstacle rays, the panic dash and the attack
 * leap read it. An attack runs PreparingAttack, LeapAttacking, Retreating, then Chasing, with
 * nextAttackTime gating the next one; the public TakeDamage interrupts it with a retreat.
 */
using System.Collections;
using UnityEngine;

public class RatAI : MonoBehaviour
{
    /// <summary>
    /// LedgeBackingOff, PreparingAttack, LeapAttacking and Retreating are driven by their own
    /// methods called from Update, and FleeResting is handled inside the decision chain. Only the
    /// other four states get their movement from the switch at the end of Update.
    /// </summary>
    public enum RatState { Roaming, Chasing, Stalking, Fleeing, PreparingAttack, LeapAttacking, Retreating, LedgeBackingOff, FleeResting }

    [Header("Текущее состояние")]
    public RatState currentState = RatState.Roaming;

    [Header("Настройки типа крысы")]
    public bool isAggressive; // false = Тихая (1 dmg), true = Агрессивная (2 dmg)
    public int maxHealth = 4;
    /// <summary>
    /// Set in Start to 6 for aggressive rats and 4 for quiet ones, and refilled to the same value
    /// by the regen in Update.
    /// </summary>
    private int currentHealth; 
    /// <summary>
    /// Seconds without taking damage before health jumps straight back to full; TakeDamage resets
    /// the count.
    /// </summary>
    public float regenDelay = 40f;
    private float regenTimer; 

    [Header("Параметры атаки")]
    public int damage = 1;
    /// <summary>
    /// Base cooldown. nextAttackTime is set from currentAttackCooldown when a retreat ends, not
    /// when the leap starts.
    /// </summary>
    public float attackCooldown = 2f;
    public float normalAttackRadius = 1.3f;
    public float aggressiveAttackRadius = 1.8f;
    private float currentAttackRadius; 
    /// <summary>
    /// Normally equal to attackCooldown. TakeDamage raises it to attackCooldown plus
    /// hitAttackCooldownPenalty, e.g. 2 + 1.5 = 3.5 s, and it drops back once the next retreat has
    /// applied it.
    /// </summary>
    private float currentAttackCooldown; 
    /// <summary>
    /// Time.time before which no new attack can start; ChasePlayer also reads it to choose between
    /// hovering at a distance and closing in.
    /// </summary>
    private float nextAttackTime; 

    [Header("Штрафы при получении урона")]
    public float hitAttackCooldownPenalty = 1.5f;

    [Header("Движение")]
    public float roamSpeed = 1.2f;
    public float chaseSpeed = 2.5f;
    public float fleeSpeed = 3.2f; 
    /// <summary>
    /// Facing and movement sign, 1 or -1. The obstacle rays are cast along it, so it must be
    /// current before CheckObstaclesAndJump runs.
    /// </summary>
    private float currentDirection = 1f; 
    /// <summary>
    /// Roam direction. Besides flipping at the patrol points, it is set to point away from the
    /// player whenever the rat gives up a chase.
    /// </summary>
    private bool movingRight = true;

    public float obstacleCheckDist = 0.6f; 
    public float jumpForce = 4.5f; 
    public float highJumpForce = 6.2f; 
    [Header("Физика и Паркур")]
    public LayerMask obstacleLayer;
    private int wallRetryCount = 0;
    /// <summary>
    /// Number of back-off-and-retry attempts at a wall while Chasing before the rat gives up and
    /// roams away.
    /// </summary>
    private const int MAX_WALL_RETRIES = 2;
    /// <summary>
    /// Counts down the ledge back-off started by CheckObstaclesAndJump; the reverse direction is
    /// kept in backoffDirection.
    /// </summary>
    private float backoffTimer = 0f;

    [Header("Логика штурма уступов")]
    public float ledgeBackoffDuration = 0.25f; 
    private float backoffDirection = 1f; 

    [Header("Тайминг недосягаемости игрока")]
    [Tooltip("Через сколько секунд (макс. 15) крыса бросит погоню, если не может достать игрока сверху/снизу")]
    public float unreachableThreshold = 15f; 
    private float unreachableTimer = 0f; 

    [Header("Перезарядка Агра (Уход домой)")]
    [Tooltip("На сколько секунд крыса полностью забывает про игрока, когда обиженная уходит домой")]
    public float aggroCooldownDuration = 4f; 
    [Tooltip("Радиус перехвата: если во время ухода крысы домой игрок сам подбежит к ней ближе чем на X метров, КД сбросится и она снова нападет")]
    public float emergencyAggroRadius = 1.8f; 
    /// <summary>
    /// Counted down every frame in Update. While above zero, the rat ignores the player unless the
    /// player is within emergencyAggroRadius.
    /// </summary>
    private float aggroCooldownTimer = 0f; 

    [Header("Буфер зоны страха от света")]
    public float lightBufferZone = 0.8f; 

    [Header("Передышка после бега")]
    public float fleeRestDuration = 5f;
    private float fleeRestTimer = 0f;

    [Header("Боевой прыжок и Отскок")]
    public float attackDashX = 5f; 
    public float attackDashY = 2.5f; 
    /// <summary>
    /// Longest the leap may last; it ends early on contact.
    /// </summary>
    public float attackDuration = 0.35f; 
    private float attackTimer = 0f;
    private float preAttackTimer = 0f;
    private float retreatMoveTimer = 0f;

    [Header("Охота и Память высоты")]
    public float detectionRadius = 5f; 
    /// <summary>
    /// Vertical gap up to which the player counts as reachable; above it, forgetTimer runs.
    /// </summary>
    public float maxVerticalReach = 2.5f; 
    /// <summary>
    /// Set in Start to 9 s for aggressive rats and 5 s otherwise.
    /// </summary>
    private float currentForgetTimeDuration = 5f; 
    private float forgetTimer = 0f;
    /// <summary>
    /// Patrol bounds. Start detaches them so they stay fixed in the world while the rat moves.
    /// </summary>
    public Transform leftPoint, rightPoint; 
    /// <summary>
    /// Direction and remaining time for wandering when the player is on another level.
    /// CheckObstaclesAndJump also writes both, to turn the search around at a wall.
    /// </summary>
    private float searchDirection = 1f;
    private float searchTimer = 0f;

    [Header("Анти-Застревание в углу")]
    private float wallStuckTimer = 0f;
    /// <summary>
    /// While set, Update skips the decision chain and the rat dashes toward the player to get past
    /// them.
    /// </summary>
    private bool isPanicOverride = false;
    private float panicOverrideTimer = 0f;

    [Header("Фиксированный страх")]
    private float minFleeTimer = 0f;
    private const float MIN_FLEE_DURATION = 2.3f;

    [Header("Звуковая система")]
    public AudioSource audioSource;
    public AudioClip soundWalk, soundRun, soundJump, soundAttack, soundDamage, soundDeath;

    private Transform playerTransform;
    private PlayerMovement playerMovement;
    private PocketLightSystem playerPockets;
    private Rigidbody2D rb;
    private bool isDead = false;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        if (audioSource == null) audioSource = GetComponent<AudioSource>();

        // Stats follow isAggressive. Aggressive rats get 6 health, 2 damage, a 9 s forget time and
        // the larger attack radius; quiet ones get 4, 1, 5 s and the normal radius. The inspector
        // value of damage is replaced here.
        currentHealth = isAggressive ? 6 : 4;
        damage = isAggressive ? 2 : 1;
        currentAttackCooldown = attackCooldown;
        currentForgetTimeDuration = isAggressive ? 9f : 5f; 
        currentAttackRadius = isAggressive ? aggressiveAttackRadius : normalAttackRadius;

        // Unparenting keeps the patrol points from moving along with the rat if they are its
        // children.
        if (leftPoint != null) leftPoint.parent = null;
        if (rightPoint != null) rightPoint.parent = null;

        // The tag lookup comes first, with a search by PlayerMovement as a fallback. If neither
        // finds a player, Update only roams.
        GameObject player = GameObject.FindWithTag("Player");
        if (player == null) player = FindAnyObjectByType<PlayerMovement>()?.gameObject;

        if (player != null)
        {
            playerTransform = player.transform;
            playerMovement = player.GetComponent<PlayerMovement>();
            playerPockets = player.GetComponent<PocketLightSystem>();
        }
    }

    void Update()
    {
        // Once dead, all AI stops; the fade coroutine started by Die keeps running.
        if (isDead) return;

        // This runs before every early return except death, so the cooldown runs out whatever the
        // state.
        if (aggroCooldownTimer > 0)
        {
            aggroCooldownTimer -= Time.deltaTime;
        }

        // Regen is all-or-nothing: an aggressive rat hit down to 3 goes straight back to 6 after
        // 40 s with no further hits.
        int baseMax = isAggressive ? 6 : 4;
        if (currentHealth < baseMax)
        {
            regenTimer += Time.deltaTime;
            if (regenTimer >= regenDelay)
            {
                currentHealth = baseMax;
                regenTimer = 0;
            }
        }

        if (playerTransform == null || (playerMovement != null && playerMovement.IsDead))
        {
            if (currentState != RatState.Roaming) SetState(RatState.Roaming);
            Roam();
            return;
        }

        // Ledge back-off runs without obstacle checks or decisions until its timer hands back to
        // Chasing.
        if (currentState == RatState.LedgeBackingOff)
        {
            ExecuteLedgeBackoff();
            return;
        }

        // Obstacle handling runs before the decision chain, so its jumps and wall reactions act
        // first this frame.
        CheckObstaclesAndJump();
        HandleWallStuckCheck();

        // The panic dash runs toward the player at 1.2 times flee speed. It ends after 1.5 s, or
        // once the rat is more than 0.6 past the player (moving right, with rat x 5.7 and player x
        // 5.0). Either way it ends in a forced flee.
        if (isPanicOverride)
        {
            panicOverrideTimer -= Time.deltaTime;
            rb.linearVelocity = new Vector2(currentDirection * fleeSpeed * 1.2f, rb.linearVelocity.y);
            FlipSprite(currentDirection);

            float distToPlayer = transform.position.x - playerTransform.position.x;
            bool playerPassed = (currentDirection > 0 && distToPlayer > 0.6f) || (currentDirection < 0 && distToPlayer < -0.6f);

            if (panicOverrideTimer <= 0f || playerPassed)
            {
                isPanicOverride = false; 
                minFleeTimer = MIN_FLEE_DURATION; 
                SetState(RatState.Fleeing);
            }
            return;
        }

        // The attack sequence controls movement until it returns to Chasing.
        if (currentState == RatState.PreparingAttack || currentState == RatState.LeapAttacking || currentState == RatState.Retreating)
        {
            ExecuteAttackAndRetreatStates();
            return;
        }

        float distanceToPlayer = Vector2.Distance(transform.position, playerTransform.position);
        float yDistance = Mathf.Abs(playerTransform.position.y - transform.position.y);

        // Any pocket light counts, except that a Match does not scare an aggressive rat.
        bool playerHasLight = playerPockets != null && playerPockets.currentLight != PocketLightSystem.LightType.None;
        if (playerHasLight && isAggressive && playerPockets.currentLight == PocketLightSystem.LightType.Match)
        {
            playerHasLight = false; 
        }

        bool canPhysicallyReachVertically = (yDistance <= maxVerticalReach);

        // A light radius of 3 with the default 0.8 buffer gives a fear zone of 3.8.
        float actualLightRadius = GetPlayerLightRadius();
        float fearZone = actualLightRadius + lightBufferZone;

        // The countdown runs before the check below, so the flee ends on the frame the timer
        // reaches zero.
        if (minFleeTimer > 0f)
        {
            minFleeTimer -= Time.deltaTime;
        }

        // Ready once the aggro cooldown has run out, or early if the player comes within
        // emergencyAggroRadius.
        bool isReadyToAggro = (aggroCooldownTimer <= 0f || distanceToPlayer <= emergencyAggroRadius);

        // The branches are in priority order: forced flee, rest after fleeing, light fear,
        // pursuit, then roaming. An earlier match blocks the later ones.
        if (minFleeTimer > 0f)
        {
            SetState(RatState.Fleeing);
        }
        else if (currentState == RatState.Fleeing && minFleeTimer <= 0f)
        {
            // A finished flee always leads into a rest of fleeRestDuration seconds.
            SetState(RatState.FleeResting);
            fleeRestTimer = fleeRestDuration;
        }
        else if (currentState == RatState.FleeResting)
        {
            // Only a light within the player's light radius plus 0.1 cuts the rest short.
            // Otherwise the rat stands still, and this branch returns before the movement switch.
            if (isReadyToAggro && playerHasLight && distanceToPlayer <= (actualLightRadius + 0.1f))
            {
                SetState(RatState.Fleeing);
                minFleeTimer = MIN_FLEE_DURATION;
            }
            else
            {
                fleeRestTimer -= Time.deltaTime;
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
                
                if (fleeRestTimer <= 0f)
                {
                    SetState(RatState.Roaming);
                }

                UpdateAudio();
                return; 
            }
        }
        else if (isReadyToAggro && playerHasLight && distanceToPlayer <= fearZone)
        {
            ResetLedgeRetries();
            unreachableTimer = 0f;

            // Inside the light itself a quiet rat flees while an aggressive one keeps stalking; in
            // the buffer ring both stalk.
            if (distanceToPlayer <= (actualLightRadius + 0.1f))
            {
                if (isAggressive) SetState(RatState.Stalking);
                else 
                {
                    SetState(RatState.Fleeing);
                    minFleeTimer = MIN_FLEE_DURATION; 
                }
            }
            else
            {
                SetState(RatState.Stalking);
            }
        }
        else if (isReadyToAggro && distanceToPlayer <= detectionRadius)
        {
            // Within vertical reach the forget timer clears; above maxVerticalReach it must run
            // out before the rat loses interest.
            if (canPhysicallyReachVertically)
            {
                forgetTimer = 0f; 

                // The leap starts only in darkness (or under a Match, for aggressive rats), within
                // the attack radius and after the cooldown.
                if (!playerHasLight && distanceToPlayer <= currentAttackRadius && Time.time >= nextAttackTime)
                {
                    ResetLedgeRetries();
                    unreachableTimer = 0f;
                    StartAttackSequence();
                    return;
                }

                // Getting here during the cooldown means the emergency radius let the player back
                // in, so the cooldown is dropped.
                if (aggroCooldownTimer > 0f)
                {
                    aggroCooldownTimer = 0f;
                }

                SetState(RatState.Chasing);
                HandleUnreachableCountdown(yDistance);
            }
            else
            {
                // Without vertical reach, chasing goes on for currentForgetTimeDuration seconds (5
                // s for a quiet rat) before the rat goes back to roaming.
                forgetTimer += Time.deltaTime;
                
                if (forgetTimer >= currentForgetTimeDuration)
                {
                    ResetLedgeRetries();
                    SetState(RatState.Roaming); 
                }
                else
                {
                    SetState(RatState.Chasing);
                    HandleUnreachableCountdown(yDistance);
                }
            }
        }
        else
        {
            ResetLedgeRetries();
            unreachableTimer = 0f;
            SetState(RatState.Roaming); 
        }

        // FleeResting, the panic dash and the attack and back-off states are handled earlier; only
        // these four states get their movement here.
        switch (currentState)
        {
            case RatState.Roaming: Roam(); break;
            case RatState.Chasing: ChasePlayer(); break;
            case RatState.Fleeing: FleeFromPlayer(); break;
            case RatState.Stalking: StalkPlayer(actualLightRadius); break;
        }

        UpdateAudio();
    }

    void SetState(RatState newState) => currentState = newState;

    /// <summary>
    /// Called just after the rat is set to Chasing. Time builds up while the player is more than
    /// 0.8 above or below, or while the rat stalls within attack radius plus 0.5 on x (1.8 for the
    /// default 1.3 radius). Otherwise the timer drains at the same rate. At the threshold the rat
    /// starts the aggro cooldown and roams away from the player.
    /// </summary>
    private void HandleUnreachableCountdown(float yDistance)
    {
        float horizontalDistance = Mathf.Abs(playerTransform.position.x - transform.position.x);
        bool isPhysicallyStuck = horizontalDistance < (currentAttackRadius + 0.5f) && Mathf.Abs(rb.linearVelocity.x) < 0.2f;

        if (yDistance > 0.8f || isPhysicallyStuck)
        {
            unreachableTimer += Time.deltaTime;
            
            if (unreachableTimer >= unreachableThreshold)
            {
                unreachableTimer = 0f;
                ResetLedgeRetries();
                
                aggroCooldownTimer = aggroCooldownDuration;
                SetState(RatState.Roaming);
                
                movingRight = transform.position.x > playerTransform.position.x;
            }
        }
        else
        {
            unreachableTimer = Mathf.Max(0f, unreachableTimer - Time.deltaTime);
        }
    }

    /// <summary>
    /// Patrols between the two points. Without both, it returns before touching velocity, so the
    /// rat keeps whatever horizontal speed it had.
    /// </summary>
    void Roam()
    {
        if (leftPoint == null || rightPoint == null) return;
        currentDirection = movingRight ? 1f : -1f;
        rb.linearVelocity = new Vector2(currentDirection * roamSpeed, rb.linearVelocity.y);
        FlipSprite(currentDirection);

        if (movingRight && transform.position.x >= rightPoint.position.x) { movingRight = false; }
        else if (!movingRight && transform.position.x <= leftPoint.position.x) { movingRight = true; }
    }

    /// <summary>
    /// Uses dx and dy separately. A vertical gap over 0.8 switches to searching for a way up or
    /// down; otherwise the rat manages its spacing for the attack.
    /// </summary>
    void ChasePlayer()
    {
        float dx = Mathf.Abs(playerTransform.position.x - transform.position.x);
        float dy = Mathf.Abs(playerTransform.position.y - transform.position.y);

        if (dy > 0.8f)
        {
            // When the player is nearly straight above or below (dx under 0.8), the rat picks a
            // random side and keeps it for 1.5 to 2.5 s. A search timer already set at a wall is
            // followed even at larger dx.
            if (dx < 0.8f || searchTimer > 0f)
            {
                searchTimer -= Time.deltaTime;
                if (searchTimer <= 0f && dx < 0.8f)
                {
                    searchDirection = Random.value > 0.5f ? 1f : -1f;
                    searchTimer = Random.Range(1.5f, 2.5f);
                }
                currentDirection = searchDirection;
            }
            else
            {
                currentDirection = Mathf.Sign(playerTransform.position.x - transform.position.x);
                searchDirection = currentDirection;
            }
            rb.linearVelocity = new Vector2(currentDirection * chaseSpeed, rb.linearVelocity.y);
        }
        else
        {
            currentDirection = Mathf.Sign(playerTransform.position.x - transform.position.x);

            // During the cooldown the rat hovers at attack radius plus 0.5, with a 0.2 band. For
            // radius 1.3 it backs off at roam speed below 1.6, closes in above 2.0 and stops in
            // between, still facing the player.
            if (Time.time < nextAttackTime)
            {
                float targetBufferRadius = currentAttackRadius + 0.5f;
                if (dx < (targetBufferRadius - 0.2f)) rb.linearVelocity = new Vector2(-currentDirection * roamSpeed, rb.linearVelocity.y);
                else if (dx > (targetBufferRadius + 0.2f)) rb.linearVelocity = new Vector2(currentDirection * chaseSpeed, rb.linearVelocity.y);
                else rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }
            else
            {
                // The attack needs the full distance within the radius, so the rat closes that.
                if (Vector2.Distance(transform.position, playerTransform.position) > currentAttackRadius) rb.linearVelocity = new Vector2(currentDirection * chaseSpeed, rb.linearVelocity.y);
                else rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }
        }
        FlipSprite(currentDirection);
    }

    void FleeFromPlayer()
    {
        // Moves straight away from the player along x; Mathf.Sign gives 1 when the x positions are
        // equal.
        currentDirection = Mathf.Sign(transform.position.x - playerTransform.position.x);
        rb.linearVelocity = new Vector2(currentDirection * fleeSpeed, rb.linearVelocity.y);
        FlipSprite(currentDirection);
    }

    /// <summary>
    /// Keeps the rat just outside the light. The target distance is radius plus 0.3, with a 0.1
    /// band: for radius 3 it walks in above 3.4 and backs away at flee speed below 3.2. Distance is
    /// measured in 2D, but the rat moves only along x.
    /// </summary>
    void StalkPlayer(float lightRadius)
    {
        float distToPlayer = Vector2.Distance(transform.position, playerTransform.position);
        currentDirection = Mathf.Sign(playerTransform.position.x - transform.position.x);
        
        float targetTetherDistance = lightRadius + 0.3f; 

        if (distToPlayer > targetTetherDistance + 0.1f) rb.linearVelocity = new Vector2(currentDirection * roamSpeed, rb.linearVelocity.y);
        else if (distToPlayer < targetTetherDistance - 0.1f) rb.linearVelocity = new Vector2(-currentDirection * fleeSpeed, rb.linearVelocity.y);
        else
        {
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            // Holding in the dead band is meant, so it does not count as cornered.
            wallStuckTimer = 0f;
        }

        FlipSprite(currentDirection);
    }

    /// <summary>
    /// Runs away from the blocking wall at chase speed for ledgeBackoffDuration, then returns to
    /// Chasing so the rat can take a run at the obstacle.
    /// </summary>
    private void ExecuteLedgeBackoff()
    {
        backoffTimer -= Time.deltaTime;
        rb.linearVelocity = new Vector2(backoffDirection * chaseSpeed, rb.linearVelocity.y);
        FlipSprite(backoffDirection);

        if (backoffTimer <= 0f) SetState(RatState.Chasing);
    }

    private void ResetLedgeRetries() => wallRetryCount = 0;

    /// <summary>
    /// Casts three rays 0.2 ahead along currentDirection, at heights 0.1, 0.5 and 1.1. A low or mid
    /// hit with a clear high ray is a step: the rat jumps if its vertical speed is near zero, using
    /// highJumpForce when the mid ray hits. A blocked high ray is a wall, handled per state. The
    /// check is skipped while preparing, leaping or resting.
    /// </summary>
    private void CheckObstaclesAndJump()
    {
        if (currentState == RatState.PreparingAttack || currentState == RatState.LeapAttacking || currentState == RatState.FleeResting) return;

        float forwardOffset = 0.2f * currentDirection;
        Vector2 lowOrigin = (Vector2)transform.position + new Vector2(forwardOffset, 0.1f);
        Vector2 midOrigin = (Vector2)transform.position + new Vector2(forwardOffset, 0.5f);
        Vector2 highOrigin = (Vector2)transform.position + new Vector2(forwardOffset, 1.1f);
        Vector2 dir = new Vector2(currentDirection, 0f);

        RaycastHit2D hitLow = Physics2D.Raycast(lowOrigin, dir, obstacleCheckDist, obstacleLayer);
        RaycastHit2D hitMid = Physics2D.Raycast(midOrigin, dir, obstacleCheckDist, obstacleLayer);
        RaycastHit2D hitHigh = Physics2D.Raycast(highOrigin, dir, obstacleCheckDist, obstacleLayer);

        bool hasObstacle = hitLow.collider != null || hitMid.collider != null;
        bool highIsClear = hitHigh.collider == null;

        float playerYOffset = (playerTransform != null) ? Mathf.Abs(playerTransform.position.y - transform.position.y) : 0f;

        if (hasObstacle)
        {
            if (highIsClear)
            {
                if (Mathf.Abs(rb.linearVelocity.y) < 0.1f)
                {
                    float finalJumpForce = (hitMid.collider != null) ? highJumpForce : jumpForce;
                    rb.linearVelocity = new Vector2(rb.linearVelocity.x, finalJumpForce);
                    PlaySound(soundJump);
                }
            }
            else
            {
                // At a wall a roaming rat turns around, while a fleeing, retreating or stalking
                // rat stops; stopping while fleeing or stalking lets HandleWallStuckCheck count it
                // as cornered.
                if (currentState == RatState.Roaming) { movingRight = !movingRight; }
                else if (currentState == RatState.Fleeing || currentState == RatState.Retreating || currentState == RatState.Stalking)
                {
                    rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
                }
                else if (currentState == RatState.Chasing)
                {
                    // When the player is on another level, the rat turns its search the other way
                    // for 1.5 to 2.5 s. On the same level it backs off and retries up to
                    // MAX_WALL_RETRIES times, then roams away from the player.
                    if (playerYOffset > 0.8f)
                    {
                        searchDirection = -currentDirection;
                        searchTimer = Random.Range(1.5f, 2.5f);
                    }
                    else
                    {
                        if (wallRetryCount < MAX_WALL_RETRIES)
                        {
                            wallRetryCount++;
                            backoffTimer = ledgeBackoffDuration;
                            backoffDirection = -currentDirection; 
                            SetState(RatState.LedgeBackingOff);
                        }
                        else
                        {
                            ResetLedgeRetries();
                            SetState(RatState.Roaming);
                            movingRight = transform.position.x > playerTransform.position.x;
                        }
                    }
                }
            }
        }
        else
        {
            if (currentState == RatState.Chasing && wallRetryCount > 0 && Mathf.Abs(rb.linearVelocity.y) < 0.1f)
            {
                RaycastHit2D finalCheckHit = Physics2D.Raycast(lowOrigin, dir, 0.3f, obstacleLayer);
                if (finalCheckHit.collider != null)
                {
                    rb.linearVelocity = new Vector2(rb.linearVelocity.x, highJumpForce);
                    PlaySound(soundJump);
                }
            }
        }
    }

    /// <summary>
    /// Starts the panic dash only if one is not already running, aimed toward the player so the rat
    /// can run past them.
    /// </summary>
    private void TriggerCorneredPanic()
    {
        if (!isPanicOverride)
        {
            isPanicOverride = true;
            panicOverrideTimer = 1.5f; 
            currentDirection = Mathf.Sign(playerTransform.position.x - transform.position.x);
        }
    }

    /// <summary>
    /// Only Fleeing and Stalking can count as cornered; any other state, or a horizontal speed of
    /// 0.1 or more, clears the timer.
    /// </summary>
    private void HandleWallStuckCheck()
    {
        if (currentState == RatState.Fleeing || currentState == RatState.Stalking)
        {
            if (Mathf.Abs(rb.linearVelocity.x) < 0.1f)
            {
                wallStuckTimer += Time.deltaTime;
                // Half a second standing still while fleeing or stalking counts as cornered; a
                // stalking hold in the tether dead band resets the timer.
                if (wallStuckTimer >= 0.5f)
                {
                    wallStuckTimer = 0f; 
                    TriggerCorneredPanic();
                }
            }
            else
            {
                wallStuckTimer = 0f;
            }
        }
        else
        {
            wallStuckTimer = 0f;
        }
    }

    /// <summary>
    /// Stops the rat for a windup (0.1 s aggressive, 0.22 s quiet) and fixes the leap direction
    /// toward the player. ExecuteAttackAndRetreatStates reads that direction when the windup ends.
    /// </summary>
    void StartAttackSequence()
    {
        SetState(RatState.PreparingAttack);
        preAttackTimer = isAggressive ? 0.1f : 0.22f; 
        rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
        currentDirection = Mathf.Sign(playerTransform.position.x - transform.position.x);
        FlipSprite(currentDirection);
    }

    void ExecuteAttackAndRetreatStates()
    {
        if (currentState == RatState.PreparingAttack)
        {
            preAttackTimer -= Time.deltaTime;
            if (preAttackTimer <= 0f)
            {
                SetState(RatState.LeapAttacking);
                attackTimer = attackDuration;
                rb.linearVelocity = new Vector2(currentDirection * attackDashX, attackDashY);
                PlaySound(soundAttack);
            }
        }
        else if (currentState == RatState.LeapAttacking)
        {
            // The hit test uses a fixed distance of 0.75, whatever the attack radius. A hit and
            // the leap time running out both lead to Retreating, so one leap deals at most one
            // hit.
            attackTimer -= Time.deltaTime;
            float dist = Vector2.Distance(transform.position, playerTransform.position);
            if (dist <= 0.75f)
            {
                HitPlayer();
                StartRetreat();
            }
            else if (attackTimer <= 0f)
            {
                StartRetreat();
            }
        }
        else if (currentState == RatState.Retreating)
        {
            // The rat runs away for up to 0.6 s, or until it is attack radius plus 0.4 from the
            // player. Only then does the cooldown start: after taking a hit, nextAttackTime
            // becomes now plus 3.5 s with the defaults, and the cooldown returns to 2 s for later
            // attacks.
            retreatMoveTimer -= Time.deltaTime;
            float dir = Mathf.Sign(transform.position.x - playerTransform.position.x);
            rb.linearVelocity = new Vector2(dir * fleeSpeed, rb.linearVelocity.y);
            FlipSprite(dir);

            float distAfterLeap = Vector2.Distance(transform.position, playerTransform.position);
            if (distAfterLeap >= currentAttackRadius + 0.4f || retreatMoveTimer <= 0f)
            {
                nextAttackTime = Time.time + currentAttackCooldown;
                currentAttackCooldown = attackCooldown; 
                SetState(RatState.Chasing); 
            }
        }
    }

    void HitPlayer()
    {
        if (playerMovement != null && !playerMovement.IsDead) playerMovement.TakeDamage();
    }

    /// <summary>
    /// Both a finished leap and taking damage enter the retreat with a fresh 0.6 s limit.
    /// </summary>
    void StartRetreat()
    {
        SetState(RatState.Retreating);
        retreatMoveTimer = 0.6f; 
    }

    /// <summary>
    /// Public entry for damage from outside. Each hit resets the regen timer. A surviving rat is
    /// knocked up and away from the player, gets the cooldown penalty and retreats, which also
    /// cancels any attack in progress.
    /// </summary>
    public void TakeDamage(int damageAmount)
    {
        if (isDead) return;
        currentHealth -= damageAmount;
        regenTimer = 0f;
        if (currentHealth <= 0) Die();
        else
        {
            PlaySound(soundDamage);
            float hitDir = Mathf.Sign(transform.position.x - playerTransform.position.x);
            rb.linearVelocity = Vector2.zero;
            rb.AddForce(new Vector2(hitDir * 2.5f, 2.5f), ForceMode2D.Impulse);

            currentAttackCooldown = attackCooldown + hitAttackCooldownPenalty;
            // When Retreating ends it sets nextAttackTime again from the same raised cooldown, so
            // the penalty counts from the end of the retreat.
            nextAttackTime = Time.time + currentAttackCooldown; 

            StartRetreat();
        }
    }

    /// <summary>
    /// Moves the body to Ignore Raycast, frees its rotation and flings it away from the player (or
    /// back against its facing if there is no player). It then turns the body upside down and
    /// starts the fade.
    /// </summary>
    private void Die()
    {
        isDead = true;
        SetState(RatState.Roaming);
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        PlaySound(soundDeath);
        float deathDir = playerTransform != null ? Mathf.Sign(transform.position.x - playerTransform.position.x) : -currentDirection;
        rb.linearVelocity = Vector2.zero;
        rb.constraints = RigidbodyConstraints2D.None;
        rb.AddForce(new Vector2(deathDir * 5f, 3.5f), ForceMode2D.Impulse);
        transform.rotation = Quaternion.Euler(0, 0, 180);
        StartCoroutine(DeathFadeCoroutine());
    }

    /// <summary>
    /// Waits 2.5 s, fades the sprite alpha to zero over 1 s, then destroys the object whether or
    /// not it has a SpriteRenderer.
    /// </summary>
    private IEnumerator DeathFadeCoroutine()
    {
        yield return new WaitForSeconds(2.5f);
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            float duration = 1f;
            float currentTime = 0f;
            Color startColor = sr.color;
            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                float alpha = Mathf.Lerp(1f, 0f, currentTime / duration);
                sr.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
                yield return null;
            }
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Loops the walk clip while roaming and the run clip in the other moving states. Vertical
    /// speed over 0.1, standing still, preparing or resting stops a walk or run loop.
    /// </summary>
    void UpdateAudio()
    {
        if (audioSource == null || isDead) return;
        if (Mathf.Abs(rb.linearVelocity.y) > 0.1f || Mathf.Abs(rb.linearVelocity.x) < 0.1f || currentState == RatState.PreparingAttack || currentState == RatState.FleeResting)
        {
            if (audioSource.isPlaying && (audioSource.clip == soundWalk || audioSource.clip == soundRun)) audioSource.Stop();
            return;
        }
        AudioClip targetClip = (currentState == RatState.Roaming) ? soundWalk : soundRun;
        // Playback restarts only when the clip changes or has stopped, so the loop is not
        // restarted every frame.
        if (audioSource.clip != targetClip || !audioSource.isPlaying)
        {
            audioSource.clip = targetClip; audioSource.loop = true; audioSource.Play();
        }
    }

    void PlaySound(AudioClip clip) { if (audioSource != null && clip != null) audioSource.PlayOneShot(clip); }

    /// <summary>
    /// Returns 0 with no light. Otherwise it returns the outer radius of an enabled Light2D found
    /// under the player, or 3.0 when no enabled Light2D is found.
    /// </summary>
    float GetPlayerLightRadius()
    {
        if (playerPockets == null || playerPockets.currentLight == PocketLightSystem.LightType.None) return 0f;
        UnityEngine.Rendering.Universal.Light2D playerLight = playerPockets.GetComponentInChildren<UnityEngine.Rendering.Universal.Light2D>();
        if (playerLight != null && playerLight.enabled) return playerLight.pointLightOuterRadius;
        return 3.0f; 
    }

    /// <summary>
    /// Faces the sprite by the sign of the x scale. A direction of 0 leaves it as it is, and a dead
    /// rat keeps its last facing.
    /// </summary>
    void FlipSprite(float direction)
    {
        if (isDead) return;
        if (direction > 0) transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        else if (direction < 0) transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }
}
