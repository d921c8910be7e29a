/*
 * Holds a limited stock of rum charges for a player who stands in the trigger and presses E.
 * Entering the trigger caches the player's pocket and survival components, and leaving clears
 * them. Update routes the key press to Interact. Interact spends one barrel charge on each use,
 * either restoring thirst or refilling the bottle. Feedback goes through a PlayerThoughts
 * component on the player.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InteractiveBarrel : MonoBehaviour
{
    [Header("Настройки бочки")]
    public int waterCharges = 10;
    public float thirstToRestoreDirectly = 50f;
    // Сколько зарядов один наполненный сосуд приносит.
    public int chargesGivenToBottle = 3;

    private bool playerInside = false;
    private PocketLightSystem playerPockets;
    private PlayerSurvival playerSurvival;

    private void Update()
    {
        if (playerInside && Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            Interact();
        }
    }

    private void Interact()
    {
        if (waterCharges <= 0)
        {
            ShowThought("Ром в бочке закончилась. Здесь сухо.");
            return;
        }

        // Without a pocket component the method returns before spending any charge, so nothing
        // changes and no thought is shown.
        if (playerPockets == null) return;

        if (!playerPockets.hasBottle)
        {
            // Ничем зачерпнуть — игрок пьёт прямо у бочки
            waterCharges--;
            if (playerSurvival != null)
            {
                // Thirst is capped at 100; for example, 70 + 50 gives 120, which Min reduces to
                // 100.
                playerSurvival.thirst = Mathf.Min(100f, playerSurvival.thirst + thirstToRestoreDirectly);
            }
            ShowThought("Напился... Но нужно найти в чём унести ром с собой.");
        }
        else
        {
            // В руках бутылка — расходуем 1 заряд бочки, в бутылку идёт chargesGivenToBottle зарядов
            waterCharges--;
            playerPockets.waterBottleCharges += chargesGivenToBottle;

            // The bottle is capped after adding. With 5 charges, a maximum of 6 and a gain of 3,
            // the sum of 8 becomes 6, and the surplus is lost while the barrel still spends its
            // charge.
            if (playerPockets.waterBottleCharges > playerPockets.maxBottleCharges)
            {
                playerPockets.waterBottleCharges = playerPockets.maxBottleCharges;
            }
            ShowThought($"Набрал ром в бутылку (+{chargesGivenToBottle} заряда). В бочке осталось: {waterCharges}");
        }
    }

    private void ShowThought(string message)
    {
        if (playerPockets != null)
        {
            PlayerThoughts thoughts = playerPockets.GetComponent<PlayerThoughts>();
            // The thought component may sit on a child of the player, so the children are searched
            // when the root has none.
            if (thoughts == null) thoughts = playerPockets.GetComponentInChildren<PlayerThoughts>();
            if (thoughts != null) thoughts.ShowThought(message);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerInside = true;
            playerPockets = collision.GetComponent<PocketLightSystem>();
            playerSurvival = collision.GetComponent<PlayerSurvival>();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerInside = false;
            // Clearing the references means a later press can't reach a player who has walked
            // away.
            playerPockets = null;
            playerSurvival = null;
        }
    }
}
