/*
 * Switches between the main, credits and settings panels and loads the gameplay scene by name.
 * Start shows only the main panel, and each Open method swaps the main panel for one sub-panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{
    [Header("Настройки сцен")]
    public string gameplaySceneName = "GameLevel"; 

    [Header("Панели меню (для заготовок)")]
    public GameObject mainMenuPanel;
    public GameObject creditsPanel;
    public GameObject settingsPanel; // Панель настроек

    void Start()
    {
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
        if (creditsPanel != null) creditsPanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
    }

    public void PlayGame()
    {
        SceneManager.LoadScene(gameplaySceneName);
    }

    public void OpenCredits()
    {
        // Unlike Start and BackToMainMenu, this does not check for null, so both panels must be
        // assigned.
        mainMenuPanel.SetActive(false);
        creditsPanel.SetActive(true);
    }

    public void OpenSettings()
    {
        mainMenuPanel.SetActive(false);
        settingsPanel.SetActive(true);
    }

    public void BackToMainMenu()
    {
        // Both sub-panels are hidden whichever one was open, so a single back button serves
        // credits and settings.
        mainMenuPanel.SetActive(true);
        if (creditsPanel != null) creditsPanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
    }

    public void QuitGame()
    {
        Debug.Log("Игра закрывается...");
        Application.Quit();
    }
}
