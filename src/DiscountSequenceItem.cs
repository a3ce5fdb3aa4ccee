/*
 * One configured discount item. ParseTo builds it from flat config keys holding its weight,
 * duration, post-completion cooldown and numbered elements. CreateSavingDiscount turns it into an
 * active discount by choosing one available element by weight and resolving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DiscountSequenceItem : Discount.ISequenceItem
{
	#region Properties

	public int ID { get; private set; }

	public int Weight { get; private set; }

	public TimeSpan OnCompleteCooldown { get; private set; }
	public TimeSpan Duration { get; private set; }

	public List<Discount.IElement> Elements { get; private set; }

	public bool IsAvailable
	{
		get
		{
			return Elements.Any(e => e.IsAvailable);
		}
	}

	#endregion

	#region Methods

	public static void ParseTo(Dictionary<string, object> dict, int id, List<Discount.ISequenceItem> storage)
	{
		// The dictionary indexer throws KeyNotFoundException if any of these three keys is
		// missing.
		var durationValue = dict[string.Format("discount_essence_{0}_duration", id)].ToString();
		var cooldownValue = dict[string.Format("discount_essence_{0}_cooldownOnComplete", id)].ToString();
		var weightValue = dict[string.Format("discount_essence_{0}_weight", id)].ToString();

		DiscountSequenceItem item = new DiscountSequenceItem();
		item.ID = id;
		item.Weight = Convert.ToInt32(weightValue);
		item.OnCompleteCooldown = TimeUtils.ParseInvariant(cooldownValue);
		item.Duration = TimeUtils.ParseInvariant(durationValue);
		item.Elements = new List<Discount.IElement>();

		// Elements are numbered from 1 and must be consecutive. The loop stops at the first
		// missing type key, so with elements 1 and 3 only element 1 is read.
		var elementIdIterator = 1;
		while (true)
		{
			object o;
			var elementKey = string.Format("discount_essence_{0}_element_{1}_type", id, elementIdIterator);
			if (!dict.TryGetValue(elementKey, out o))
			{
				break;
			}
			var elementType = o.ToString();
			var element = Discount.CreateElementByType((Discount.ElementType)Enum.Parse(typeof(Discount.ElementType), elementType));
			element.ParseFromConfig(dict, id, elementIdIterator);
			item.Elements.Add(element);
			++elementIdIterator;
		}

		// The duplicate check runs after the elements are parsed, so a bad element fails before a
		// duplicate ID is reported.
		if (storage.Any(c => c.ID == id))
		{
			throw new Exception("DiscountEssence detected id duplicate. Id: " + id);
		}

		if (item.Elements.Count < 1)
		{
			throw new Exception("DiscountEssence must contains at least 1 element. Id: " + id);
		}

		storage.Add(item);
	}

	public Discount.ISavingDiscount CreateSavingDiscount(DateTime now)
	{
		var available = Elements.Where(c => c.IsAvailable).ToList();
		if (available.Count < 1)
		{
			throw new Exception("Failed to create Discount.ISavingDiscount, because haven't available elements. ID: " + ID);
		}

		// Only available elements take part, and each one's Weight is passed as its drop weight.
		var discount = DropManager.GenerateDrop<Discount.IElement>(available.Count, i => available[i], i => available[i].Weight);
		discount.Resolve();

		var result = new DiscountSaving();
		result.Element = discount;
		// Example: a Duration of 2 hours created at 12:00 ends at 14:00.
		result.ExpectedEnd = now + Duration;
		result.OnCompleteCooldown = OnCompleteCooldown;

		return result;
	}

	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();

		sb.Append(GetType());
		sb.Append(" ID: ");
		sb.Append(ID);

		return sb.ToString();
	}

	#endregion
}
