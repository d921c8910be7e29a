using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Job 21: the pause menu.
/// </summary>
public class PauseTests
{
    [Fact]
    public void EscapePausesAndResumes()
    {
        var menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        menu.pauseMenuPanel = new GameObject("PausePanel");
        Host.RunFrame();
        Assert.False(menu.pauseMenuPanel.activeSelf);

        Host.Press(Key.Escape);
        Host.RunFrame();
        Host.Release(Key.Escape);
        Assert.True(menu.pauseMenuPanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        Host.Press(Key.Escape);
        Host.RunFrame();
        Host.Release(Key.Escape);
        Assert.False(menu.pauseMenuPanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }
}
