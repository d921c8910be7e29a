using UnityEngine;
using TMPro;
using System.Collections;

/// <summary>
/// Shows one line at a time in a bubble; a new line replaces the current one and restarts its
/// timer.
/// </summary>
public class PlayerThoughts : MonoBehaviour
{
    [Header("UI Компоненты")]
    public GameObject bubbleContainer;    // Сюда перетаскиваем BubbleContainer
    public TextMeshProUGUI textComponent; // Сюда перетаскиваем BubbleText

    [Header("Настройки")]
    public float displayDuration = 2.5f; // Сколько секунд фраза будет висеть в воздухе
    
    private Coroutine activeCoroutine; // Для отслеживания таймера

    private void Start()
    {
        // На старте облачко должно быть скрыто!
        if (bubbleContainer != null) bubbleContainer.SetActive(false);
    }

    // Публичная функция, вызываемая извне (например, из PocketLightSystem)
    public void ShowThought(string message)
    {
        // Если облачко уже было активно, сбрасываем таймер
        if (activeCoroutine != null) StopCoroutine(activeCoroutine);
        
        activeCoroutine = StartCoroutine(DisplayRoutine(message));
    }

    private IEnumerator DisplayRoutine(string message)
    {
        // If either UI reference is missing the routine ends at once and nothing is shown.
        if (textComponent != null && bubbleContainer != null)
        {
            textComponent.text = message; // Вставляем текст
            bubbleContainer.SetActive(true); // Показываем облачко
            
            yield return new WaitForSeconds(displayDuration); // Ждем указанное время
            
            bubbleContainer.SetActive(false); // Скрываем облачко
        }
    }
}
