using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using TMPro;
using System.Collections;

/// <summary>
/// Exit point: while the Player-tagged collider is inside the trigger, pressing E shows the victory
/// message and loads the menu after a delay.
/// </summary>
public class ExitTrigger : MonoBehaviour
{
    [Header("Интерфейс победы")]
    public TMP_Text victoryText; // Сюда перетащим Text из Canvas_UI

    [Header("Подсказка для игрока (Опционально)")]
    public GameObject interactionHint; // Подсказка, чтобы игрок знал, что нужно нажать E при выходе

    [Header("Настройки сцены")]
    public string mainMenuSceneName = "MainMenu";
    [TextArea]
    public string message = "Я нашел выход, ура!";
    public float delayBeforeMenu = 3.0f;

    private bool isPlayerInside = false;
    /// <summary>
    /// Once set, this blocks both a second E press and the hint reappearing on re-entry.
    /// </summary>
    private bool isGameEnding = false;

    private void Start()
    {
        // Скрываем текст победы и подсказку при запуске игры
        if (victoryText != null)
            victoryText.gameObject.SetActive(false);
            
        if (interactionHint != null)
            interactionHint.SetActive(false);
    }

    // Когда персонаж коснулся сферы на люке
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && !isGameEnding)
        {
            isPlayerInside = true;
            
            // Выводим подсказку, что нужно нажать E
            if (interactionHint != null)
                interactionHint.SetActive(true);
        }
    }

    // Когда персонаж отошел от сферы
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            isPlayerInside = false;
            
            if (interactionHint != null)
                interactionHint.SetActive(false);
        }
    }

    private void Update()
    {
        // Проверяем, что игрок стоит на люке, не закончил игру, и нажал клавишу E
        if (isPlayerInside && !isGameEnding && Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            StartCoroutine(FinishGameSequence());
        }
    }

    private IEnumerator FinishGameSequence()
    {
        // Set before the first yield so Update cannot start a second sequence on the next frame.
        isGameEnding = true;

        // Прячем подсказку про кнопку E
        if (interactionHint != null)
            interactionHint.SetActive(false);

        // Включаем наше сообщение "Я нашел выход, ура!"
        if (victoryText != null)
        {
            victoryText.text = message;
            victoryText.gameObject.SetActive(true);
        }

        // Ждем, наслаждаясь победой
        yield return new WaitForSeconds(delayBeforeMenu);

        // Загружаем главное меню
        SceneManager.LoadScene(mainMenuSceneName);
    }
}
