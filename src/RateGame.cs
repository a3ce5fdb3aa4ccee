using UnityEngine;

/// <summary>
/// The player's answer to the rate prompt, kept in the local settings. "Yes" opens the store page.
/// </summary>
public class RateGame
{
    public const string StoreUrl = "http://game.example/store";

    private static RateGame instance = new RateGame();

    public static RateGame Instance
    {
        get { return instance; }
    }

    public void RateYes()
    {
        Application.OpenURL(StoreUrl);
        SetAnswer("yes");
    }

    public void RateNo()
    {
        SetAnswer("no");
    }

    public void RateLater()
    {
        SetAnswer("later");
    }

    private void SetAnswer(string answer)
    {
        Debug.Log("RateGame answer: " + answer);
        Settings.Instance.LocalSave.RateGameAnswer = answer;
        Settings.Instance.Save();
    }
}
