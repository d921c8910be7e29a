/*
 * Every frame, writes the match and candle counts to texts. While a light burns, it shows a
 * container whose icon takes its sprite, size and offset from that light type's settings and fills
 * by the item's lifetime over the type's full duration. With no light, the container is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIManager : MonoBehaviour
{
    [Header("Ссылки на текстовые счетчики")]
    public TMP_Text matchesText;
    public TMP_Text fatCandleText;
    public TMP_Text waxCandleText;

    [Header("Настройки тающей иконки")]
    public Image burningIconImage;
    public GameObject lightUIContainer;

    [Header("Индивидуальные настройки предметов")]
    public LightUI_Settings matchUI;
    public LightUI_Settings fatCandleUI;
    public LightUI_Settings waxCandleUI;

    [System.Serializable]
    public struct LightUI_Settings
    {
        public Sprite sprite;
        public float width;
        public float height;
        public Vector2 positionOffset;
    }

    [Header("Ссылка на систему карманов")]
    public PocketLightSystem playerInventory;

    void Update()
    {
        // The three texts below are not null-checked, so all of them must be assigned once an
        // inventory is set.
        if (playerInventory == null) return;

        matchesText.text = $"Спички: {playerInventory.matchCount}";
        fatCandleText.text = $"Жировые свечи: {playerInventory.fatCandleCount}";
        waxCandleText.text = $"Восковые свечи: {playerInventory.waxCandleCount}";

        if (playerInventory.currentLight != PocketLightSystem.LightType.None)
        {
            if (lightUIContainer != null) lightUIContainer.SetActive(true);

            // These defaults remain for any light type the switch does not list; the empty
            // settings have no sprite, so the icon is then left unchanged.
            float currentMaxDuration = 1f;
            LightUI_Settings activeSettings = new LightUI_Settings();

            switch (playerInventory.currentLight)
            {
                case PocketLightSystem.LightType.Match:
                    activeSettings = matchUI;
                    currentMaxDuration = playerInventory.matchDuration;
                    break;
                case PocketLightSystem.LightType.FatCandle:
                    activeSettings = fatCandleUI;
                    currentMaxDuration = playerInventory.fatCandleDuration;
                    break;
                case PocketLightSystem.LightType.WaxCandle:
                    activeSettings = waxCandleUI;
                    currentMaxDuration = playerInventory.waxCandleDuration;
                    break;
            }

            // Without a sprite for the active type, the geometry and fill are not updated either.
            if (burningIconImage != null && activeSettings.sprite != null)
            {
                // Применяем спрайт
                burningIconImage.sprite = activeSettings.sprite;

                // --- СБРОС И НАСТРОЙКА ГЕОМЕТРИИ СТРОГО ПО РАЗМЕРАМ ИНСПЕКТОРА ---
                // Закрепляем центр якоря и точку вращения в строгом центре (0.5, 0.5)
                burningIconImage.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                // The layout is reset every frame, so inspector edits show live and any other
                // change to this RectTransform is overwritten.
                burningIconImage.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                burningIconImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);

                // Устанавливаем базовые размеры (ширину и высоту) напрямую из переменных инспектора
                burningIconImage.rectTransform.sizeDelta = new Vector2(activeSettings.width, activeSettings.height);

                // Смещение иконки от центра, указанное в Инспекторе
                burningIconImage.rectTransform.anchoredPosition = activeSettings.positionOffset;

                // Анимация заполнения полоски прогресса горения
                if (currentMaxDuration > 0)
                {
                    // E.g. a lifetime of 3 against a duration of 10 fills 0.3; the guard above
                    // avoids dividing by zero.
                    float fillProgress = playerInventory.currentItemLifetime / currentMaxDuration;
                    burningIconImage.fillAmount = fillProgress;
                }
            }
        }
        else
        {
            // The container is only hidden, so the icon keeps its last sprite and fill until the
            // next light.
            if (lightUIContainer != null) lightUIContainer.SetActive(false);
        }
    }
}
