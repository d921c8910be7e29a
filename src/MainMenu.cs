/*
 * Loads the named gameplay scene or quits the application, for use by menu buttons.
 */
using UnityEngine;
using UnityEngine.SceneManagement; // Нужно для переключения сцен

public class MainMenu : MonoBehaviour
{
    [Header("Настройки сцен")]
    [Tooltip("Level_1")]
    public string gameplaySceneName = "GameplayScene"; 
    public void StartGame()
    {
        // Переключаемся на сцену геймплея
        SceneManager.LoadScene(gameplaySceneName);
    }

    public void ExitGame()
    {
        Debug.Log("Выход");
        
        // Quit does not end play mode in the Editor, so the log line is the only visible result
        // there.
        Application.Quit();
    }
}
