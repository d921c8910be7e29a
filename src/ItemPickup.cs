/*
 * Turns a touching Player-tagged object into inventory gains on its PocketLightSystem, chosen by
 * itemType and scaled by amount. The pickup destroys itself only after a pocket component is
 * found. Otherwise it stays in the scene and can be collected on a later contact.
 */
using UnityEngine;

public class ItemPickup : MonoBehaviour
{
    public enum ItemType
    {
        Match,
        FatCandle,
        WaxCandle,
        Food,
        Bottle,
        Rope,
        Fat
    }

    [Header("Настройки предмета")]
    public ItemType itemType;
    /// <summary>
    /// Added as given to the counter for stackable types. Zero or negative values are not rejected.
    /// </summary>
    public int amount = 1;    // На случай, если спаунер положит в одно место стопку

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Проверяем, что об нас коснулся именно игрок
        if (collision.CompareTag("Player"))
        {
            // Only the collider's own object is searched here, not its children, so a pocket
            // component on a child is never found.
            PocketLightSystem pockets = collision.GetComponent<PocketLightSystem>();
            
            if (pockets != null)
            {
                // Прибавляем подобранную вещь в reserve кармана
                switch (itemType)
                {
                    case ItemType.Match:
                        pockets.matchCount += amount;
                        Debug.Log($"Подобрано спичек: +{amount}. Всего: {pockets.matchCount}");
                        break;
                    case ItemType.FatCandle:
                        pockets.fatCandleCount += amount;
                        Debug.Log($"Подобрано жировых свечей: +{amount}. Всего: {pockets.fatCandleCount}");
                        break;
                    case ItemType.WaxCandle:
                        pockets.waxCandleCount += amount;
                        Debug.Log($"Подобрано восковых свечей: +{amount}. Всего: {pockets.waxCandleCount}");
                        break;
                    case ItemType.Food:
                        pockets.foodCount += amount;
                        Debug.Log($"Подобрано еды: +{amount}");
                        break;
                    case ItemType.Bottle:
                        // A bottle only sets the flag. It ignores amount and leaves the bottle
                        // charges unchanged.
                        pockets.hasBottle = true;
                        Debug.Log("Подобрана бутылка!");
                        break;
                    case ItemType.Rope:
                        pockets.ropeCount += amount;
                        Debug.Log($"Подобрано веревок: +{amount}");
                        break;
                    case ItemType.Fat:
                        pockets.fatCount += amount;
                        Debug.Log($"Подобрано жира: +{amount}");
                        break;
                }

                // Предмет подобран — удаляем его со сцены!
                Destroy(gameObject);
            }
        }
    }
}
