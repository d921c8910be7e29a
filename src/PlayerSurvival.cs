/*
 * Runs the player's survival loop each frame: hunger and thirst drain toward zero, an empty stat
 * deals health damage per second, and both staying high enough regenerates health. The same Update
 * picks which timed thought to show. While a stat is low it shows occasional grumbling, and once a
 * stat hits zero it shows faster panic lines. It also reads keys that spend items stored on the
 * sibling PocketLightSystem to craft a candle, eat or drink. Rat attacks enter through the public
 * damage method and, while a bottle is carried, count toward breaking it. Once PlayerMovement
 * reports death, the whole Update tick and all further damage stop.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class PlayerSurvival : MonoBehaviour
{
    [Header("Параметры Здоровья")]
    public float maxHealth = 100f;
    /// <summary>
    /// Overwritten with maxHealth in Start, so the Inspector value here has no effect once the game
    /// runs.
    /// </summary>
    public float currentHealth = 100f;
    
    [Tooltip("Сколько ХП восстанавливается в секунду, если сытость и вода выше порога регенерации")]
    public float regenRate = 1f;
    
    [Range(0, 100)]
    [Tooltip("Процент голода и жажды (например, 60), выше которого начинается регенерация")]
    public float regenThreshold = 60f;

    [Header("Параметры Жизнеобеспечения (0 - 100)")]
    public float hunger = 100f;
    public float thirst = 100f;

    [Range(0, 100)]
    [Tooltip("Порог в %, ниже которого Алекс начинает ворчать о голоде/жажде")]
    public float atmosphericThreshold = 30f;

    [Header("Скорость падения ресурсов (единиц в секунду)")]
    public float hungerDecreaseRate = 0.5f;
    /// <summary>
    /// Per-second rates scaled by Time.deltaTime; with the defaults a full 100 thirst empties in
    /// 125 seconds and 100 hunger in 200.
    /// </summary>
    public float thirstDecreaseRate = 0.8f;
    
    [Header("Урон от истощения (в секунду)")]
    public float starvationDamage = 1f;
    /// <summary>
    /// Both apply together when both stats are zero, for 2.5 health per second by default.
    /// Regeneration cannot offset this, since it needs both stats above regenThreshold.
    /// </summary>
    public float dehydrationDamage = 1.5f;

    [Header("=== НАСТРОЙКИ БУТЫЛКИ ===")]
    [Tooltip("Сколько ударов крысы подряд разбивают бутылку")]
    public int ratHitsToBreakBottle = 2;
    [Tooltip("Сколько жажды восстанавливает один глоток из бутылки")]
    public float thirstRestoredPerSip = 35f;
    [Tooltip("Сколько голода восстанавливает одна еда")]
    public float hungerRestoredPerFood = 35f;
    
    /// <summary>
    /// Reset to zero when the bottle breaks or when a sip is taken.
    /// </summary>
    private int consecutiveRatHits = 0;
    private PlayerMovement playerMovement;
    /// <summary>
    /// Rope, fat, food, candle counts and the bottle state all live on PocketLightSystem, and this
    /// class reads and writes them directly.
    /// </summary>
    private PocketLightSystem playerPockets;

    [Header("Настройки КД мыслей (в секундах)")]
    [Tooltip("Как часто Алекс ворчит, когда показатели просто низкие (< 20%)")]
    public float atmosphericThoughtInterval = 120f;
    [Tooltip("Как часто Алекс паникует, когда показатели уже на нуле (0%)")]
    public float criticalThoughtInterval = 7f;

    [Header("Пул фраз: Низкий уровень (Голод < 20%)")]
    public string[] hungerThoughts = 
    {
        "Живот подводит от голода...",
        "Мне бы хоть сухарь червивый..."
    };

    [Header("Пул фраз: Низкий уровень (Жажда < 20%)")]
    public string[] thirstThoughts = 
    {
        "В горле пересохло...",
        "Мне нужен глоток рома или воды..."
    };

    [Header("Пул фраз: КРИТИЧЕСКИЙ (Голод на 0%)")]
    public string[] criticalHungerThoughts = 
    {
        "Я подыхаю с голоду...",
        "В животе пусто, силы покидают меня!"
    };

    [Header("Пул фраз: КРИТИЧЕСКИЙ (Жажда на 0%)")]
    public string[] criticalThirstThoughts = 
    {
        "Смертельно хочется пить...",
        "Обезвоживание прикончит меня быстрее крыс..."
    };

    [Header("Пул фраз: КРИТИЧЕСКИЙ (И Голод, и Жажда на 0%)")]
    public string[] criticalBothThoughts = 
    {
        "Трюм прикончит меня... Ни глотка, ни крошки...",
        "Конец близок. Ни воды, ни еды..."
    };

    /// <summary>
    /// Found once in children at Start and used only for timed thoughts; the item and rat messages
    /// look on this object first, then children, on every call.
    /// </summary>
    private PlayerThoughts thoughts;
    private float hungerThoughtTimer = 0f;
    private float thirstThoughtTimer = 0f;
    private float criticalThoughtTimer = 0f;

    private void Start()
    {
        playerMovement = GetComponent<PlayerMovement>();
        playerPockets = GetComponent<PocketLightSystem>(); // Берем карманы
        thoughts = GetComponentInChildren<PlayerThoughts>();
        currentHealth = maxHealth;
        
        // Starting 3 seconds short of the interval makes the first grumble appear about 3 seconds
        // after a stat drops below the threshold; with 120 the timer starts at 117.
        hungerThoughtTimer = atmosphericThoughtInterval - 3f;
        thirstThoughtTimer = atmosphericThoughtInterval - 3f;
        criticalThoughtTimer = criticalThoughtInterval - 1f;
    }

    private void Update()
    {
        // 1. Мертвых не едим
        if (playerMovement != null && playerMovement.IsDead) return;

        // --- ТИК ЖИЗНЕОБЕСПЕЧЕНИЯ ---
        hunger = Mathf.Max(0f, hunger - hungerDecreaseRate * Time.deltaTime);
        // Clamping at zero lets the <= 0 checks below catch an empty stat and keeps it from going
        // negative: hunger 0.3 minus 0.5 over one second gives 0, not -0.2.
        thirst = Mathf.Max(0f, thirst - thirstDecreaseRate * Time.deltaTime);
        bool isStarving = hunger <= 0f;
        bool isDehydrated = thirst <= 0f;

        // Only one handler runs per frame, and each resets the other's timers, so moving between
        // the low and empty regimes restarts that regime's pacing.
        if (isStarving || isDehydrated)
        {
            HandleCriticalThoughts(isStarving, isDehydrated);
        }
        else
        {
            HandleAtmosphericThoughts();
        }

        // 2. Урон от голода/жажды
        if (isStarving) ApplyDirectDamage(starvationDamage * Time.deltaTime);
        if (isDehydrated) ApplyDirectDamage(dehydrationDamage * Time.deltaTime);

        // 3. Регенерация здоровья
        HandleRegeneration();

        // --- УПРАВЛЕНИЕ И КРАФТ ---
        if (Keyboard.current != null)
        {
            // Keys are checked independently, so several pressed in one frame all act, in the
            // order craft, eat, drink.
            if (Keyboard.current.zKey.wasPressedThisFrame) CraftFatCandle();
            if (Keyboard.current.digit4Key.wasPressedThisFrame) EatFood();
            if (Keyboard.current.qKey.wasPressedThisFrame) DrinkFromBottle();
        }
    }
    private void HandleAtmosphericThoughts()
    {
        // Keeps the critical timer one second short of firing while nothing is empty, so the first
        // panic line arrives about a second after a stat reaches zero.
        criticalThoughtTimer = criticalThoughtInterval - 1f;

        if (hunger < atmosphericThreshold)
        {
            hungerThoughtTimer += Time.deltaTime;
            // Once the accumulated time reaches the interval, a phrase shows and the timer
            // restarts at zero, so later grumbles come every full interval while the stat stays
            // low.
            if (hungerThoughtTimer >= atmosphericThoughtInterval)
            {
                ShowRandomThought(hungerThoughts);
                hungerThoughtTimer = 0f;
            }
        }
        else
        {
            // Parked 3 seconds short of firing, matching Start, so each fresh drop below the
            // threshold grumbles quickly.
            hungerThoughtTimer = atmosphericThoughtInterval - 3f;
        }

        if (thirst < atmosphericThreshold)
        {
            thirstThoughtTimer += Time.deltaTime;
            if (thirstThoughtTimer >= atmosphericThoughtInterval)
            {
                ShowRandomThought(thirstThoughts);
                thirstThoughtTimer = 0f;
            }
        }
        else
        {
            thirstThoughtTimer = atmosphericThoughtInterval - 3f;
        }
    }

    private void HandleCriticalThoughts(bool starving, bool dehydrated)
    {
        // Zeroing these means that after recovering from zero to a value still under the
        // threshold, the next grumble waits a full interval rather than 3 seconds.
        hungerThoughtTimer = 0f;
        thirstThoughtTimer = 0f;
        criticalThoughtTimer += Time.deltaTime;

        if (criticalThoughtTimer >= criticalThoughtInterval)
        {
            criticalThoughtTimer = 0f;

            // Both empty takes priority; a single-stat pool is used only when exactly one stat is
            // zero, and the caller ensures at least one flag is true.
            if (starving && dehydrated) ShowRandomThought(criticalBothThoughts);
            else if (starving) ShowRandomThought(criticalHungerThoughts);
            else if (dehydrated) ShowRandomThought(criticalThirstThoughts);
        }
    }

    private void HandleRegeneration()
    {
        // Health 99.8 with regenRate 1 over a 0.5-second frame becomes 100, capped by Mathf.Min,
        // not 100.3.
        if (hunger > regenThreshold && thirst > regenThreshold && currentHealth < maxHealth)
        {
            currentHealth = Mathf.Min(maxHealth, currentHealth + regenRate * Time.deltaTime);
        }
    }

    /// <summary>
    /// Damage is applied first, then the hit is counted toward the bottle only if one is held.
    /// </summary>
    public void ApplyDamageFromAttack(float amount)
    {
        ApplyDirectDamage(amount);

        // Если крыса бьет Алекса по тактам, пока у него есть бутылка — она копит урон
        if (playerPockets != null && playerPockets.hasBottle)
        {
            consecutiveRatHits++;
            // With ratHitsToBreakBottle 2, the first hit makes the count 1 and the second makes it
            // 2. That meets the limit and clears the bottle, its charges and the counter.
            if (consecutiveRatHits >= ratHitsToBreakBottle)
            {
                playerPockets.hasBottle = false;
                playerPockets.waterBottleCharges = 0;
                consecutiveRatHits = 0;

                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("О нет! Крысы разбили бутылку!");
            }
        }
    }

    private void ApplyDirectDamage(float amount)
    {
        // Returns early once PlayerMovement reports death, so damage after that point changes
        // nothing.
        if (playerMovement != null && playerMovement.IsDead) return;

        currentHealth -= amount;
        // Health never goes below zero, and any hit that brings it to zero calls Die.
        currentHealth = Mathf.Max(0f, currentHealth);

        if (currentHealth <= 0f)
        {
            if (playerMovement != null) playerMovement.Die();
        }
    }

    private void ShowRandomThought(string[] pool)
    {
        // Skips silently when no PlayerThoughts was found or the pool is null or empty, so
        // emptying a phrase array in the Inspector mutes that category.
        if (thoughts != null && pool != null && pool.Length > 0)
        {
            // The int overload of Random.Range excludes the upper bound, so a two-phrase pool
            // yields index 0 or 1.
            string randomPhrase = pool[Random.Range(0, pool.Length)];
            thoughts.ShowThought(randomPhrase);
        }
    }

    // --- МЕТОДЫ ПРЕДМЕТОВ ---
    private void CraftFatCandle()
    {
        // Without a PocketLightSystem, crafting, eating and drinking do nothing and show no
        // message.
        if (playerPockets != null)
        {
            // One rope plus one fat makes one fat candle, which TriggerIgnitionFromMovement on
            // PocketLightSystem can later spend.
            if (playerPockets.ropeCount >= 1 && playerPockets.fatCount >= 1)
            {
                playerPockets.ropeCount -= 1;
                playerPockets.fatCount -= 1;
                playerPockets.fatCandleCount += 1;
                
                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("Скрутил жировую свечу из веревки и жира!");
            }
            else
            {
                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("Не из чего крафтить. Нужна 1 веревка и 1 жир.");
            }
        }
    }

    private void EatFood()
    {
        if (playerPockets != null)
        {
            if (playerPockets.foodCount > 0)
            {
                playerPockets.foodCount -= 1;
                // Capped at 100, so hunger 80 plus 35 gives 100 and the surplus is lost.
                hunger = Mathf.Min(100f, hunger + hungerRestoredPerFood);
                
                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("Поел немного припасов. Силы возвращаются.");
            }
            else
            {
                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("У меня нет еды...");
            }
        }
    }

    private void DrinkFromBottle()
    {
        if (playerPockets != null)
        {
            // Without a bottle the method returns before charges are looked at, so leftover
            // charges cannot be drunk.
            if (!playerPockets.hasBottle)
            {
                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("У меня нет бутылки, чтобы пить на ходу.");
                return;
            }

            // A sip always spends one whole charge, even when it can add little: thirst 90 plus 35
            // is capped at 100.
            if (playerPockets.waterBottleCharges > 0)
            {
                playerPockets.waterBottleCharges -= 1;
                
                // Утоляем жажду на 35%
                thirst = Mathf.Min(100f, thirst + thirstRestoredPerSip);
                
                // Сбрасываем счетчик ударов, так как пьем воду
                consecutiveRatHits = 0;

                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                // Shows the count after the decrement, so 3 charges before drinking reads as 2.
                if (t != null) t.ShowThought($"Утолил жажду. Зарядов осталось: {playerPockets.waterBottleCharges}");
            }
            else
            {
                PlayerThoughts t = GetComponent<PlayerThoughts>();
                if (t == null) t = GetComponentInChildren<PlayerThoughts>();
                if (t != null) t.ShowThought("Бутылка пуста!");
            }
        }
    }
}
