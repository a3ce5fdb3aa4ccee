using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A leaderboard row. Its deck button opens the battle-deck popup with that player's units.
/// </summary>
public class WeeklyEventPanel : MonoBehaviour
{
    [SerializeField] private TextV2 positionText;
    [SerializeField] private TextV2 levelText;
    [SerializeField] private TextV2 nickText;
    [SerializeField] private TextV2 bestText;
    [SerializeField] private TextV2 totalText;
    [SerializeField] private GameObject currentPlayerHighlight;
    [SerializeField] private Button deckButton;

    private int position;

    private void Awake()
    {
        deckButton.onClick.AddListener(OnDeckButtonClicked);
    }

    /// <summary>
    /// Position is the 0-based index in the top list, or -1 for the player outside it.
    /// </summary>
    public void Init(bool isCurrentPlayer, int position, string deckIdOrLevel, string nickname, string bestScore, string totalScore)
    {
        this.position = position;
        positionText.text = position < 0 ? "-" : (position + 1).ToString();
        levelText.text = deckIdOrLevel;
        nickText.text = nickname;
        bestText.text = bestScore;
        totalText.text = totalScore;
        currentPlayerHighlight.SetActive(isCurrentPlayer);
    }

    /// <summary>
    /// Only rows of the top list carry a deck.
    /// </summary>
    private void OnDeckButtonClicked()
    {
        if (position < 0)
        {
            return;
        }

        var deck = WeeklyEventManager.Instance.Top[position].Deck;
        MenuManager.Instance.Present<BattleDeckMenu>(m => m.Init(deck, m.transform.InverseTransformPoint(deckButton.transform.position)));
    }
}
