/*
 * An active discount that can be priced and saved: it holds the chosen element, its end time and
 * the cooldown to apply afterwards. CreateJObject flattens these into the private JsonData shape
 * for Json.NET. Load rebuilds the element from its stored type name and payload.
 */
using System;
using Newtonsoft.Json.Linq;

public class DiscountSaving : Discount.ISavingDiscount
{
	#region Properties

	public Discount.IElement Element { get; set; }

	public DateTime ExpectedEnd { get; set; }

	public TimeSpan OnCompleteCooldown { get; set; }

	#endregion

	#region Methods

	public int ApplyToPrice(int price)
	{
		if (price < 0)
		{
			throw new Exception("Invalid price detected while applying discount: " + price);
		}

		// DiscountValue is the percent of the price that is removed, as "-N%" shows. For example,
		// 30 on 200 gives 140.
		var percenteges = 0.01f * (100 - Element.DiscountValue);
		// Rounds to the nearest int: 15 on 99 gives 0.85 * 99 = 84.15, so 84.
		return UnityEngine.Mathf.RoundToInt(price * percenteges);
	}

	public JObject CreateJObject()
	{
		var data = new JsonData();
		data.CurrentType = Element.DiscountType.ToString();
		// Serialize throws for a coins-unit element whose target was never resolved.
		data.CurrentData = Element.Serialize();
		data.ExpectedEnd = ExpectedEnd.Ticks;
		data.DiscountValue = Element.DiscountValue;
		data.OnCompleteCooldown = OnCompleteCooldown;

		return JObject.FromObject(data);
	}

	public void Load(JObject obj)
	{
		var data = obj.ToObject<JsonData>();
		// The stored type name must parse to an ElementType, or Enum.Parse throws.
		var element = Discount.CreateElementByType((Discount.ElementType)Enum.Parse(typeof(Discount.ElementType), data.CurrentType));
		element.Load(data.CurrentData, data.DiscountValue);
		Element = element;
		ExpectedEnd = DateTime.FromBinary(data.ExpectedEnd);
		OnCompleteCooldown = data.OnCompleteCooldown;
	}

	#endregion

	private class JsonData
	{
		public string CurrentType { get; set; }
		public string CurrentData { get; set; }
		public long ExpectedEnd { get; set; }
		public int DiscountValue { get; set; }
		public TimeSpan OnCompleteCooldown { get; set; }
	}
}
