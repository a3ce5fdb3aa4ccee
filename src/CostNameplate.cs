using UnityEngine;

/// <summary>
/// Shows a price: the amount and its currency.
/// </summary>
public class CostNameplate : MonoBehaviour
{
    [SerializeField] private TextV2 costText;

    public void SetCost(InGameCurrencies currency, int amount)
    {
        costText.text = string.Format("{0} {1}", NumberUtils.GetGroupSeparatedNumber(amount), currency);
    }
}
