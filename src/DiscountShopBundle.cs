/*
 * A discount on a shop bundle. Config names the bundle with its percent and weight, and the
 * element stays available until the bundle is bought. Resolve activates the bundle in the shop,
 * and the save stores only the bundle name.
 */
using System;
using System.Collections.Generic;

public class DiscountShopBundle : Discount.IElement
{
	public int DiscountValue { get; private set; }
	public int Weight { get; private set; }
	public Shop.ShopBundleType Bundle { get; private set; }

	public bool IsAvailable
	{
		get
		{
			return !Shop.Instance.IsShopBundleBought(Bundle);
		}
	}

	public Discount.ElementType DiscountType
	{
		get
		{
			return Discount.ElementType.ShopBundle;
		}
	}

	public void ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
	{
		var packNameStr = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "packName");
		var discountStr = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "discount");
		var weightStr = DiscountsConfigLoader.GetEssenceValue(dict, essenceId, elementId, "weight");

		// Enum.Parse throws if packName is not a Shop.ShopBundleType name, and Convert.ToInt32
		// throws on a non-numeric discount or weight.
		var packName = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), packNameStr);
		var discount = Convert.ToInt32(discountStr);
		var weight = Convert.ToInt32(weightStr);

		Bundle = packName;
		DiscountValue = discount;
		Weight = weight;
	}

	public void Resolve()
	{
		Shop.Instance.ActivateBundle(Bundle);
	}

	public void Load(string content, int discount)
	{
		Bundle = (Shop.ShopBundleType)Enum.Parse(typeof(Shop.ShopBundleType), content);
		DiscountValue = discount;
		// The save holds no weight, so a restored element reports 0.
		Weight = 0;
	}

	public string Serialize()
	{
		return Bundle.ToString();
	}

	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();

		sb.Append(DiscountType);
		sb.Append(" Bundle: ");
		sb.Append(Bundle.ToString());

		return sb.ToString();
	}
}
