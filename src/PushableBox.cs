/*
 * Lets the player grab and drag a box with the E key. Trigger enter and exit track whether a
 * Player-tagged collider is in range and cache its PlayerMovement, Rigidbody2D and Animator.
 * Grabbing welds the box to the player with a FixedJoint2D, ignores their mutual collision, frees
 * the box's horizontal motion and swaps in a push speed on PlayerMovement. Releasing undoes each
 * of these steps and freezes X again. While grabbed, Update picks the hold animation and loops the
 * drag sound from the box's horizontal speed. Collisions with any RatAI collider are turned off.
 */
using UnityEngine;
using UnityEngine.InputSystem; // Обязательный namespace для современной системы ввода!

public class PushableBox : MonoBehaviour
{
    [Header("Настройки скорости")]
    [Tooltip("Скорость Алекса, когда он тащит или толкает этот ящик")]
    public float playerPushSpeed = 1.1f; 

    [Header("Анимация (Имена состояний)")]
    [Tooltip("Анимация, когда Алекс держит ящик и СТОИТ НА МЕСТЕ")]
    public string pushIdleAnimationName = "Push_Hold";

    [Tooltip("Анимация, когда Алекс держит ящик и ИДЕТ/ТОЛКАЕТ")]
    public string pushWalkAnimationName = "Push_Hold";

    [Tooltip("Имя анимации возврата в покой (обычный Idle игрока)")]
    public string releaseAnimationName = "Idle";

    [Header("Аудио (Звук волочения ящика)")]
    public AudioSource audioSource;
    public AudioClip dragSound;

    [HideInInspector] public bool isGrabbed = false;
    private bool isPlayerNearby = false;

    private PlayerMovement playerMovement;
    private Rigidbody2D playerRb;
    private Animator playerAnimator;
    private Rigidbody2D boxRb;
    private FixedJoint2D physicsJoint;
    
    /// <summary>
    /// The pushSpeed PlayerMovement had before the grab, written back on release.
    /// </summary>
    private float originalPlayerSpeed;

    void Start()
    {
        boxRb = GetComponent<Rigidbody2D>();
        if (boxRb != null)
        {
            boxRb.bodyType = RigidbodyType2D.Dynamic;
            // A dynamic body with X frozen can still fall vertically but cannot be shoved sideways
            // until grabbed.
            LockBoxPhysics();
        }
    }

    void Update()
    {
        // Проверяем Keyboard.current.eKey
        if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            // E toggles: releasing works from anywhere, but grabbing needs the player inside the
            // trigger.
            if (isGrabbed) SetGrabbed(false);
            else if (isPlayerNearby) SetGrabbed(true);
        }

        // АНИМАЦИИ И ЗВУК
        if (isGrabbed && boxRb != null)
        {
            // A horizontal speed above 0.05 counts as pushing; with the default names both hold
            // animations are the same state.
            bool isPushing = Mathf.Abs(boxRb.linearVelocity.x) > 0.05f;

            if (playerAnimator != null)
            {
                playerAnimator.Play(isPushing ? pushWalkAnimationName : pushIdleAnimationName);
            }

            if (isPushing && audioSource != null && dragSound != null)
            {
                // The looped clip starts only when nothing is playing, so it is not restarted
                // every frame.
                if (!audioSource.isPlaying)
                {
                    audioSource.clip = dragSound;
                    audioSource.loop = true;
                    audioSource.Play();
                }
            }
            else if (!isPushing && audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }

    public void LockBoxPhysics()
    {
        if (boxRb != null)
        {
            boxRb.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
        }
    }

    public void UnlockBoxPhysicsForPushing()
    {
        if (boxRb != null)
        {
            boxRb.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
    }

    public void SetGrabbed(bool grabbed)
    {
        isGrabbed = grabbed;

        if (isGrabbed)
        {
            UnlockBoxPhysicsForPushing();

            // The joint is created only when a player body is cached and no joint exists yet, so
            // grabbing again cannot add a second joint.
            if (playerRb != null && physicsJoint == null)
            {
                Collider2D myCollider = GetComponent<Collider2D>();
                Collider2D playerCollider = playerRb.GetComponent<Collider2D>();
                if (myCollider != null && playerCollider != null)
                { 
                    // Ignoring the box-player contact keeps the jointed bodies from pushing
                    // against each other.
                    Physics2D.IgnoreCollision(myCollider, playerCollider, true); 
                }

                // The joint ties the box's body to the player's body, so the box follows the
                // player's movement.
                physicsJoint = gameObject.AddComponent<FixedJoint2D>();
                physicsJoint.connectedBody = playerRb;
            }

            if (playerMovement != null)
            {
                playerMovement.isPushingBox = true;
                playerMovement.currentBox = this;
                // The current speed is saved before being replaced with this box's speed, 1.1 by
                // default.
                originalPlayerSpeed = playerMovement.pushSpeed;
                playerMovement.pushSpeed = playerPushSpeed;
            }
        }
        else
        {
            if (playerRb != null)
            {
                Collider2D myCollider = GetComponent<Collider2D>();
                Collider2D playerCollider = playerRb.GetComponent<Collider2D>();
                if (myCollider != null && playerCollider != null)
                { 
                    Physics2D.IgnoreCollision(myCollider, playerCollider, false); 
                }
            }

            if (physicsJoint != null)
            {
                Destroy(physicsJoint);
                physicsJoint = null;
            }

            if (playerMovement != null)
            {
                playerMovement.isPushingBox = false;
                playerMovement.pushSpeed = originalPlayerSpeed;
            }

            // Re-freezing X after the joint is removed leaves the box where it was dropped.
            LockBoxPhysics();

            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            if (playerAnimator != null)
            {
                playerAnimator.Play(releaseAnimationName);
            }

            // If the player left the trigger while holding, the exit handler kept these
            // references; they are cleared here once the box is let go.
            if (!isPlayerNearby)
            {
                playerMovement = null;
                playerRb = null;
                playerAnimator = null;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerNearby = true;
            // While the box is held, the cached references are not replaced, and the hint shows
            // only for a free box.
            if (!isGrabbed)
            {
                playerMovement = collision.GetComponent<PlayerMovement>();
                playerRb = collision.GetComponent<Rigidbody2D>();
                playerAnimator = collision.GetComponentInChildren<Animator>();

                PlayerThoughts thoughtsSystem = collision.GetComponent<PlayerThoughts>();
                if (thoughtsSystem == null) thoughtsSystem = collision.GetComponentInChildren<PlayerThoughts>();
                
                if (thoughtsSystem != null) thoughtsSystem.ShowThought("Этот ящик можно сдвинуть! Нажмите E");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerNearby = false;
            if (!isGrabbed)
            {
                playerMovement = null;
                playerRb = null;
                playerAnimator = null;
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Once a collider with RatAI touches the box, collisions between that pair are ignored and
        // never restored here.
        if (collision.collider.GetComponent<RatAI>() != null)
        {
            Collider2D myCollider = GetComponent<Collider2D>();
            if (myCollider != null) Physics2D.IgnoreCollision(myCollider, collision.collider, true);
        }
    }
}
