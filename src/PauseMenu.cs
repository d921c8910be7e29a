using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

/// <summary>
/// Esc toggles pause by setting Time.timeScale; it also resets time to 1 when the scene starts.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    [Header("Настройки сцены")]
    public string mainMenuSceneName = "MainMenu";

    [Header("UI Панель Паузы")]
    public GameObject pauseMenuPanel;

    private bool isPaused = false;

    void Start()
    {
        // Прячем меню паузы при запуске игры
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }
        // timeScale is global and survives scene loads, so a previous scene could have left it at
        // 0.
        Time.timeScale = 1f; // Убеждаемся, что время течет
    }

    void Update()
    {
        // Обработка нажатия клавиши Esc через новую Input System (UnityEngine.InputSystem)
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (isPaused)
            {
                ResumeGame();
            }
            else
            {
                PauseGame();
            }
        }
    }

    public void ResumeGame()
    {
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }
        Time.timeScale = 1f; // Запускаем время
        isPaused = false;
    }

    private void PauseGame()
    {
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(true);
        }
        // Unscaled timers and Update input keep running, which is why Esc can still resume.
        Time.timeScale = 0f; // Моментально замораживаем всё (физику, горение ног, ходьбу)
        isPaused = true;
    }

    public void ExitToMenu()
    {
        // Without this, the loaded scene would start frozen, since timeScale carries over.
        Time.timeScale = 1f; // ОБЯЗАТЕЛЬНО размораживаем время перед выходом в меню!
        SceneManager.LoadScene(mainMenuSceneName);
    }
}
