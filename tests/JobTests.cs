using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class JobTests
{
    static void Frames(int count, params string[] held)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(0.02f, held);
        }
    }

    [Fact]
    public void PauseStopsTimeAndEscapeAgainResumes()
    {
        Engine.Reset();
        var panel = new GameObject("PausePanel");
        var menu = new GameObject("Menus").AddComponent<PauseMenu>();
        menu.pauseMenuUI = panel;
        Frames(1, "Escape");
        Assert.True(menu.isPaused);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Single(Engine.Objects, panel);
        Frames(1);
        Frames(1, "Escape");
        Assert.False(menu.isPaused);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void ScoreAddsAndResetsAndTimerRunsAndResets()
    {
        Engine.Reset();
        var hud = new GameObject("HUD");
        var score = hud.AddComponent<DisplayScoreScript>();
        score.scoreText = hud.AddComponent<TextMeshProUGUI>();
        score.timerText = hud.AddComponent<TextMeshProUGUI>();
        Frames(50);
        DisplayScoreScript.Instance.AddScore(5);
        Frames(1);
        Assert.Equal("5", score.scoreText.text);
        Assert.Equal("1.02", score.timerText.text);
        DisplayScoreScript.Instance.ResetScore();
        DisplayScoreScript.Instance.ResetPlayerTimer();
        Frames(1);
        Assert.Equal("0", score.scoreText.text);
        Assert.Equal("0.02", score.timerText.text);
    }
}
