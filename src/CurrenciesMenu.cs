using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop page of one currency, opened when the player has too little of it.
/// </summary>
public class CurrenciesMenu : CommonMenu
{
    [SerializeField] private TextV2 currencyText;
    [SerializeField] private Button closeButton;

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(RaiseMenuClosed);
    }

    public void Init(InGameCurrencies currency)
    {
        currencyText.text = currency.ToString();
    }
}
