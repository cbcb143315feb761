using TMPro;
using UnityEngine;

/// <summary>
/// HUD score and run timer; the timer runs in game time, so it stops while paused.
/// </summary>
public class DisplayScoreScript : MonoBehaviour
{
    //Singleton
    public static DisplayScoreScript Instance { get; private set; }

    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI timerText;
    public float score;
    public float playerTimer;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        playerTimer += Time.deltaTime;
        scoreText.text = score.ToString();
        timerText.text = playerTimer.ToString("F2");
    }

    public void AddScore(float amount)
    {
        score += amount;
    }

    public void ResetScore()
    {
        score = 0;
    }

    public void ResetPlayerTimer()
    {
        playerTimer = 0;
    }
}
