/*
 * A discount on a unit bought with coins. Config gives its percent and weight, and Resolve then
 * picks the actual unit at random from those currently buyable for coins. Serialize and Load store
 * just that unit's type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DiscountCoinsUnit : Discount.IElement
{
	private const InGameCurrencies Currency = InGameCurrencies.Coins;

	public int DiscountValue { get; private set; }
	public int Weight { get; private set; }
	public CreatureTemplate.CreatureType Target { get; private set; }

	private IEnumerable<CreatureTemplate> AvailableTargets
	{
		get
		{
			// Narrows the units buyable for in-game currency to those whose buy condition asks for
			// coins.
			return UnitsManager.Instance.UnitsCanBeBoughtForInGameCurrency
				.Where(c => UnitsManager.Instance.GetCreature(c.UnitId).BuyCondition.Currency == InGameCurrencies.Coins);
		}
	}

	public bool IsAvailable
	{
		get
		{
			return AvailableTargets.Any();
		}
	}

	public Discount.ElementType DiscountType
	{
		get
		{
			return Discount.ElementType.CoinsUnit;
		}
	}

	public void Resolve()
	{
		var available = AvailableTargets.ToList();
		if (available.Count == 0)
		{
			throw new Exception("Failed to apply DiscountElementCoinsOfferUnit: no available targets");
		}

		// Range with int bounds excludes the upper bound, so the index runs from 0 to Count-1,
		// each value equally likely.
		var index = UnityEngine.Random.Range(0, available.Count);
		Target = available[index].UnitId;
	}

	void Discount.IElement.ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
	{
		var discountStr = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount");
		var weightStr = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight");

		var discount = Convert.ToInt32(discountStr);
		var weight = Convert.ToInt32(weightStr);

		DiscountValue = discount;
		Weight = weight;
		// Target stays None until Resolve runs. Serialize throws in that state, so Resolve must
		// come first.
		Target = CreatureTemplate.CreatureType.None;
	}

	public void Load(string content, int discount)
	{
		DiscountValue = discount;
		// The save holds no weight, so a restored element reports 0.
		Weight = 0;
		Target = (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), content);
	}

	public string Serialize()
	{
		if (Target == CreatureTemplate.CreatureType.None)
		{
			throw new Exception("Failed to serialize DiscountElementCoinsOfferUnit. Target is None.");
		}

		return Target.ToString();
	}

	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();

		sb.Append(DiscountType);
		sb.Append(" Target: ");
		sb.Append(Target.ToString());

		return sb.ToString();
	}
}
