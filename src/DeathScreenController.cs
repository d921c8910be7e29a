using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections;

/// <summary>
/// Drives the death screen: waits, then grows a darkness oval from nothing while fading it in, then
/// shows the text and finally the buttons. Start hides the panel so it never shows before the
/// sequence runs.
/// </summary>
public class DeathScreenController : MonoBehaviour
{
    [Header("UI Элементы экрана смерти")]
    public GameObject deathCanvasPanel;    // Общая панель смерти
    public Image darknessOval;             // Спрайт черного овала овала тьмы
    public TextMeshProUGUI deathText;      // Текст "Растворился в темноте"
    public GameObject buttonsGroup;        // Родительский объект кнопок

    [Header("Настройки таймингов и размеров")]
    public float delayBeforeFade = 3.0f;   // 3 секунды перед началом
    public float fadeDuration = 2.5f;      // Длительность заполнения экрана тьмой
    [Tooltip("Максимальный размер, до которого раздувается пятно тьмы, чтобы закрыть экран")]
    public float maxOvalScale = 15.0f;     // Размер овала к концу анимации

    private void Start()
    {
        // Скрываем абсолютно всё при старте игры
        if (deathCanvasPanel != null)
        {
            deathCanvasPanel.SetActive(false);
        }
    }

    // Запускает последовательность экрана смерти
    public void StartDeathSequence()
    {
        // Each call starts an independent coroutine, so calling this twice runs two overlapping
        // sequences on the same UI.
        StartCoroutine(DeathSequenceRoutine());
    }

    /// <summary>
    /// The delay uses scaled time, so with Time.timeScale at 0 the sequence stalls until time
    /// resumes.
    /// </summary>
    private IEnumerator DeathSequenceRoutine()
    {
        // Задержка перед началом затемнения
        yield return new WaitForSeconds(delayBeforeFade);

        if (deathCanvasPanel != null)
        {
            deathCanvasPanel.SetActive(true);
            if (buttonsGroup != null) buttonsGroup.SetActive(false); // Кнопки скрыты
            if (deathText != null) deathText.gameObject.SetActive(false); // Текст скрыт

            // Плавное растворение прозрачности И увеличение овала тьмы из ниоткуда
            if (darknessOval != null)
            {
                Color c = darknessOval.color;
                c.a = 0f; // Полностью прозрачный
                darknessOval.color = c;
                darknessOval.transform.localScale = Vector3.zero; // Размер = 0 из ниоткуда

                float elapsed = 0f;
                // Time.deltaTime can overshoot, so t may end slightly above 1 on the last frame;
                // the loop exits with alpha and scale at or near full. With fadeDuration at 0 or
                // below the loop is skipped and the oval stays invisible at scale 0.
                while (elapsed < fadeDuration)
                {
                    elapsed += Time.deltaTime;
                    // Example: fadeDuration 2.5 and elapsed 1.0 give t 0.4, alpha 0.4 and scale 6
                    // for maxOvalScale 15.
                    float t = elapsed / fadeDuration;

                    // Плавно темнеет (alpha 0 -> 1)
                    c.a = Mathf.Lerp(0f, 1f, t);
                    darknessOval.color = c;

                    // Плавно надувается (scale 0 -> maxOvalScale)
                    darknessOval.transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(maxOvalScale, maxOvalScale, maxOvalScale), t);

                    yield return null;
                }
            }

            // Конец заливки тьмой — экран полностью закрыт черным овалом
            if (deathText != null)
            {
                deathText.gameObject.SetActive(true);
                deathText.text = "Растворился в темноте"; // Авторский текст
            }
            
            // Небольшая пауза перед появлением кнопок
            yield return new WaitForSeconds(0.7f);

            if (buttonsGroup != null)
            {
                buttonsGroup.SetActive(true);
            }
        }
    }

    // --- Методы для внутренних кнопок экрана смерти ---

    public void RestartLevel()
    {
        // Reloads by build index, so the active scene must be in the build settings.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void ReturnToMenu()
    {
        // Выход в главное меню через переключение сцен
        SceneManager.LoadScene("MainMenu"); 
    }
}
