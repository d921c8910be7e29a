using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One-shot chest: pressing E in range gives fixed supplies and a full bottle, then locks.
/// </summary>
public class InteractiveChest : MonoBehaviour
{
    [Header("Настройки лута")]
    public int matchesToGive = 1;      // Сдаем игроку 1 спичку
    public int fatCandlesToGive;       // Жировые свечи
    public int waxCandlesToGive = 1;   // Сдаем игроку 1 восковую свечу
    public int foodToGive = 1;         // Сдаем игроку 1 еду
    public int bottlesToGive = 1;      // Сдаем игроку 1 бутылку

    [Header("Визуал")]
    public Sprite openedChestSprite;   // Сюда перетащим ОТКРЫТЫЙ спрайт из папки Bone

    private SpriteRenderer spriteRenderer;
    private bool isOpened = false;
    private bool playerInside = false;
    private PocketLightSystem playerPockets;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        // Если игрок рядом, сундук не открыт и нажал клавишу E
        if (playerInside && !isOpened && Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            OpenChest();
        }
    }

    private void OpenChest()
    {
        // Locks the chest even when playerPockets is null, so in that case the loot is lost.
        isOpened = true; // Блокируем сундук, чтобы нельзя было эксплойтить лут

        // 1. Меняем спрайт на открытый
        if (openedChestSprite != null)
        {
            spriteRenderer.sprite = openedChestSprite;
        }

        // 2. Щедро выдаем стартовые припасы в карман игрока!
        if (playerPockets != null)
        {
            playerPockets.matchCount += matchesToGive;
            playerPockets.fatCandleCount += fatCandlesToGive;
            playerPockets.waxCandleCount += waxCandlesToGive;
            playerPockets.foodCount += foodToGive;
            playerPockets.hasBottle = true;
            // The bottle is refilled to the maximum regardless of its current charges.
            playerPockets.waterBottleCharges = playerPockets.maxBottleCharges;

            // Ищем компонент мыслей (на игроке или в дочерних объектах)
            PlayerThoughts thoughts = playerPockets.GetComponent<PlayerThoughts>();
            if (thoughts == null) thoughts = playerPockets.GetComponentInChildren<PlayerThoughts>();
            if (thoughts != null)
            {
                thoughts.ShowThought("О, припасы! Это спасет мне жизнь.");
            }
        }
    }

    // --- Триггер зоны сундука ---
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerInside = true;

            playerPockets = collision.GetComponent<PocketLightSystem>();
            // The child search lets the pockets component live below the object that owns the
            // collider.
            if (playerPockets == null) playerPockets = collision.GetComponentInChildren<PocketLightSystem>();

            if (!isOpened)
            {
                PlayerThoughts thoughts = collision.GetComponent<PlayerThoughts>();
                if (thoughts == null) thoughts = collision.GetComponentInChildren<PlayerThoughts>();
                if (thoughts != null)
                {
                    thoughts.ShowThought("Я могу открыть сундук! Нажмите E");
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // playerPockets is kept after exit; opening still requires playerInside.
            playerInside = false;
        }
    }
}
