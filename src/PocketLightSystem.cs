/*
 * Holds the player's pocket inventory and the single active light source.
 * TriggerIgnitionFromMovement spends one match or candle and calls SetLightState. That sets the
 * Light2D radius, intensity and flicker range for the item, starts its burn timer and marks a held
 * light on the animator and PlayerMovement. Update counts the timer down and switches to None when
 * it runs out. The food, bottle, rope and fat fields have no logic here and are read and changed
 * by PlayerSurvival.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

public class PocketLightSystem : MonoBehaviour
{
    [Header("Ссылки на компоненты")]
    public Light2D playerLight;      // Источник света на Алексе
    public LightFlicker flickerScript; // Скрипт мерцания огня
    private Animator animator;       // Аниматор Алекса
    private PlayerMovement movementScript;
    
    /// <summary>
    /// None means nothing is lit; each other value has its own duration and light settings in
    /// SetLightState.
    /// </summary>
    public enum LightType { None, Match, FatCandle, WaxCandle }

    [Header("Карманы Алекса (Количество предметов)")]
    public int matchCount = 5;      // Сколько спичек в наличии
    public int fatCandleCount = 2;  // Сколько жировых свечей
    public int waxCandleCount = 1;  // Сколько восковых свечей
    
    [Header("Время горения (в секундах)")]
    public float matchDuration = 15f;      // Спичка горит 15 секунд
    public float fatCandleDuration = 60f;  // Жировка горит 1 минуту
    public float waxCandleDuration = 180f; // Восковая горит 3 минуты

    [Header("=== ЕДА, ВОДА И РЕСУРСЫ ===")]
    public int foodCount = 0;           // Кнопка 4
    public bool hasBottle = false;      // Бутылка
    public int waterBottleCharges = 0;  // Заряды воды
    public int maxBottleCharges = 3;    // Точно 3 глотка
    public int ropeCount = 0;           // Ресурс 1 для ксвечки
    public int fatCount = 0;            // Ресурс 2 для ксвечки
    
    [Header("Текущее состояние")]
    public LightType currentLight = LightType.None;
    /// <summary>
    /// Seconds left for the lit item; set from that item's duration in SetLightState and zeroed
    /// when the light goes out.
    /// </summary>
    public float currentItemLifetime = 0f;
    void Start()
    {
        // Ищем аниматор и скрипт движения
        animator = GetComponentInChildren<Animator>();
        movementScript = GetComponent<PlayerMovement>();
        
        // ЖЕСТКАЯ СИНХРОНИЗАЦИЯ: Даем аниматору 1 тик проснуться и сразу выравниваем ноги
        Invoke(nameof(SyncInitialLight), 0.02f);
    }

    void SyncInitialLight()
    {
        // Only the animator flag and hasCandle are synced here; the Light2D, flicker and burn
        // timer are left as they are.
        bool holding = currentLight != LightType.None;
        // The controller check avoids setting a parameter on an Animator that has no controller
        // assigned.
        if (animator != null && animator.runtimeAnimatorController != null)
        {
            animator.SetBool("isHoldingLight", holding);
        }
        if (movementScript != null) movementScript.hasCandle = holding;
    }

    void Update()
    {
        if (Keyboard.current == null) return;

        if (currentLight != LightType.None)
        {
            currentItemLifetime -= Time.deltaTime;
            // When time runs out, the light goes fully off through SetLightState(None), which also
            // clears the held-item state on PlayerMovement.
            if (currentItemLifetime <= 0f) SetLightState(LightType.None);
        }
    }

    // Принимает решение от PlayerMovement, хватает ли свечи из инвентаря
    public bool TriggerIgnitionFromMovement(PocketLightSystem.LightType type, PlayerThoughts thoughtsSystem)
    {
        // Each branch refuses with a warning and a thought when its count is zero or less,
        // otherwise spends exactly one item; the returned bool tells the caller whether a light
        // came on.
        if (type == LightType.Match)
        {
            if (matchCount <= 0)
            {
                Debug.LogWarning("Попытка взять Спичку провалилась: в PocketLightSystem их 0 штук!");
                if (thoughtsSystem != null) thoughtsSystem.ShowThought("У меня нет спичек...");
                return false;
            }
            // The current light is not checked, so lighting while something burns replaces it and
            // discards its remaining time.
            matchCount--;
            SetLightState(LightType.Match);
            return true;
        }
        else if (type == LightType.FatCandle)
        {
            if (fatCandleCount <= 0)
            {
                Debug.LogWarning("Попытка взять Жировую свечу провалилась: в PocketLightSystem их 0 штук!");
                if (thoughtsSystem != null) thoughtsSystem.ShowThought("Нет жировых свечей...");
                return false;
            }
            fatCandleCount--;
            SetLightState(LightType.FatCandle);
            return true;
        }
        else if (type == LightType.WaxCandle)
        {
            if (waxCandleCount <= 0)
            {
                Debug.LogWarning("Попытка взять Восковую свечу провалилась: в PocketLightSystem их 0 штук!");
                if (thoughtsSystem != null) thoughtsSystem.ShowThought("Нет восковых свечей...");
                return false;
            }
            waxCandleCount--;
            SetLightState(LightType.WaxCandle);
            return true;
        }

        // None or any other value spends nothing and lights nothing.
        return false;
    }

    // Изменение состояния света
    public void SetLightState(LightType type)
    {
        currentLight = type;

        // Switching off clears the light, flicker, timer, animator flag and held-item state, then
        // returns before any per-item settings.
        if (type == LightType.None)
        {
            if (playerLight != null) playerLight.enabled = false;
            if (flickerScript != null) flickerScript.enabled = false;
            currentItemLifetime = 0f;
            
            if (animator != null) animator.SetBool("isHoldingLight", false);
            if (movementScript != null) 
            {
                movementScript.hasCandle = false;
                movementScript.ChangeHeldItem("None");
            }
            return;
        }

        if (playerLight != null) playerLight.enabled = true;
        if (animator != null) animator.SetBool("isHoldingLight", true);
        // These shared steps run for every lit item before the switch applies the item-specific
        // values.
        if (movementScript != null) movementScript.hasCandle = true;

        // Each case sets the radii, base intensity, burn time and flicker range. By default a
        // match reaches an outer radius of 1.8 for 15 seconds, and a wax candle reaches 5.5 for
        // 180.
        switch (type)
        {
            case LightType.Match:
                playerLight.pointLightInnerRadius = 0.2f;
                playerLight.pointLightOuterRadius = 1.8f;
                playerLight.intensity = 1.0f;
                currentItemLifetime = matchDuration;

                if (flickerScript != null)
                {
                    flickerScript.enabled = true;
                    flickerScript.minIntensity = 0.5f;
                    flickerScript.maxIntensity = 1.3f;
                    flickerScript.flickerSpeed = 0.04f;
                }
                break;

            case LightType.FatCandle:
                playerLight.pointLightInnerRadius = 0.6f;
                playerLight.pointLightOuterRadius = 3.5f;
                playerLight.intensity = 1.2f;
                currentItemLifetime = fatCandleDuration;

                if (flickerScript != null)
                {
                    flickerScript.enabled = true;
                    flickerScript.minIntensity = 0.9f; 
                    flickerScript.maxIntensity = 1.4f; 
                    flickerScript.flickerSpeed = 0.09f;
                }
                break;

            case LightType.WaxCandle:
                playerLight.pointLightInnerRadius = 1.2f;
                playerLight.pointLightOuterRadius = 5.5f;
                playerLight.intensity = 1.6f;
                currentItemLifetime = waxCandleDuration;

                if (flickerScript != null)
                {
                    flickerScript.enabled = true;
                    flickerScript.minIntensity = 1.4f;
                    flickerScript.maxIntensity = 1.7f;
                    flickerScript.flickerSpeed = 0.15f;
                }
                break;
        }
    }
}
