/*
 * Copies player survival stats and pocket counts to the UI every frame. Health, hunger and thirst
 * drive three fill images, three counts drive texts, and a bottle fill image is shown only while a
 * bottle with charges exists. References not set in the inspector are found by type at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SurvivalUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ НА ИГРОКА ===")]
    public PlayerSurvival playerSurvival;
    public PocketLightSystem playerPockets;

    [Header("=== ВЕРХНИЙ ПРАВЫЙ УГОЛ: ИКОНКИ-БАРЫ ===")]
    public Image healthImage;
    public Image hungerImage;
    public Image thirstImage;

    [Header("=== НИЖНИЙ ПРАВЫЙ УГОЛ: КАРМАНЫ ===")]
    public TMP_Text fatText;
    public TMP_Text ropeText;
    public TMP_Text foodText;

    [Tooltip("Иконка Бутылки (Режим заполнения: Filled)")]
    public Image bottleImage;

    void Start()
    {
        if (playerSurvival == null) playerSurvival = FindAnyObjectByType<PlayerSurvival>();
        if (playerPockets == null) playerPockets = FindAnyObjectByType<PocketLightSystem>();
    }

    void Update()
    {
        UpdateStatusBars();
        UpdatePocketCounters();
        UpdateBottleUI();
    }

    private void UpdateStatusBars()
    {
        // Stats are divided by 100, so they are treated as a 0 to 100 scale, e.g. a health of 75
        // fills 0.75; Image clamps fillAmount to the 0 to 1 range.
        if (playerSurvival == null) return;

        if (healthImage != null)
            healthImage.fillAmount = playerSurvival.currentHealth / 100f;

        if (thirstImage != null)
            thirstImage.fillAmount = playerSurvival.thirst / 100f;

        if (hungerImage != null)
            hungerImage.fillAmount = playerSurvival.hunger / 100f;
    }

    private void UpdatePocketCounters()
    {
        // Each text is skipped separately when unassigned, so any subset of counters can be used.
        if (playerPockets == null) return;
        if (fatText != null) fatText.text = playerPockets.fatCount.ToString();
        if (ropeText != null) ropeText.text = playerPockets.ropeCount.ToString();
        if (foodText != null) foodText.text = playerPockets.foodCount.ToString();
    }

    private void UpdateBottleUI()
    {
        if (playerPockets == null || bottleImage == null) return;

        // Динамическое скрытие и отображение бутылочки
        if (playerPockets.hasBottle && playerPockets.waterBottleCharges > 0)
        {
            bottleImage.gameObject.SetActive(true);
            // The cast prevents integer division, e.g. 2 of 3 charges fills 0.667 instead of 0.
            bottleImage.fillAmount = (float)playerPockets.waterBottleCharges / playerPockets.maxBottleCharges;
        }
        else
        {
            // The whole object is hidden, not just emptied, when there is no bottle or no charge
            // left.
            bottleImage.gameObject.SetActive(false);
        }
    }
}
