/*
 * Tests the main menu's two controllers by clicking named buttons and checking panels, quitting
 * and the scene that loads.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 1 and 2: the main menu's two controllers.
/// </summary>
public class MenuTests
{
    [Fact]
    public void MenuControllerSwitchesPanelsPlaysAndQuits()
    {
        Game.Load("MainMenu");
        var menu = Object.FindAnyObjectByType<MainMenuController>();
        Assert.Equal((true, false, false), Panels(menu));
        Game.Play("click OpenCredits");
        Assert.Equal((false, true, false), Panels(menu));
        Game.Play("click BackToMainMenu", "click OpenSettings");
        Assert.Equal((false, false, true), Panels(menu));
        Game.Play("click BackToMainMenu");
        Assert.Equal((true, false, false), Panels(menu));

        Assert.True(Quits("click QuitGame"));
        Game.Play("click PlayGame");
        Assert.Equal("GameLevel", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MainMenuStartsTheLevelAndExitsWithALogLine()
    {
        Game.Load("MainMenu");
        var log = new StringWriter();
        TextWriter standardError = Console.Error;
        // Standard error is captured here so the exit's log line can be checked.
        Console.SetError(log);
        try
        {
            Assert.True(Quits("click ExitGame"));
        }
        finally
        {
            // Restored in finally so a failing assertion leaves no redirected error output for
            // later tests.
            Console.SetError(standardError);
        }
        Assert.Contains("Выход", log.ToString());

        Game.Play("click StartGame");
        // StartGame loads by build index, so the test checks index 1 rather than a name.
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    private static (bool, bool, bool) Panels(MainMenuController menu)
    {
        return (menu.mainMenuPanel.activeSelf, menu.creditsPanel.activeSelf, menu.settingsPanel.activeSelf);
    }

    private static bool Quits(string line)
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        // The handler is removed after the one line so later tests' quits don't set this flag.
        Application.quitting += onQuit;
        Game.Play(line);
        Application.quitting -= onQuit;
        return quit;
    }
}
