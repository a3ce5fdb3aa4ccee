/*
 * Builds a discount sequence from flat config. A space-separated ID list under the sequence's key
 * names the items, each item is parsed into one shared list, and the list is handed to the
 * sequence with Init. GetEssenceValue is the lookup that elements use for their own fields.
 */
using System;
using System.Collections.Generic;

public class DiscountsConfigLoader : Discount.IConfigLoader
{
	#region Methods

	public static string GetEssenceValue(Dictionary<string, object> dict, int essenceId, int elementId, string field)
	{
		// Example: essence 3, element 2 and field "discount" give
		// "discount_essence_3_element_2_discount".
		var columnName = string.Format("discount_essence_{0}_element_{1}_{2}", essenceId, elementId, field);
		object value;
		if (!dict.TryGetValue(columnName, out value))
		{
			throw new Exception("Not found key " + columnName + " at config");
		}
		return value.ToString();
	}

	public Discount.ISequence Load(Dictionary<string, object> dict, Discount.Sequence sequenceType)
	{
		switch (sequenceType)
		{
			case Discount.Sequence.Start:
				return LoadSequence(dict, "discount_startSequence", new DiscountSequenceStart());
			case Discount.Sequence.Random:
				return LoadSequence(dict, "discount_randomSequence", new DiscountSequenceRandom());
		}

		throw new Exception("ConfigDiscountsLoader invalid type: " + sequenceType);
	}

	private Discount.ISequence LoadSequence(Dictionary<string, object> dict, string sequenceKey, Discount.ISequence sequence)
	{
		var essencesIds = ParseIds(dict, sequenceKey);
		var essences = new List<Discount.ISequenceItem>();
		// Items are parsed in list order into one list, which lets ParseTo reject an ID seen
		// earlier.
		foreach (var id in essencesIds)
		{
			DiscountSequenceItem.ParseTo(dict, id, essences);
		}
		sequence.Init(essences);
		return sequence;
	}

	private int[] ParseIds(Dictionary<string, object> dict, string key)
	{
		object o;
		if (!dict.TryGetValue(key, out o))
		{
			throw new Exception("DiscountEssencesLoader: Failed to parse ids for " + key);
		}

		var idsStr = o.ToString();
		// Only spaces separate IDs, and empty entries are dropped: "4  7 9" gives [4, 7, 9], and a
		// blank value gives no items.
		var split = idsStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		var result = new int[split.Length];
		for (int i = 0; i < result.Length; ++i)
		{
			int id;
			if (!int.TryParse(split[i], out id))
			{
				throw new Exception("Failed to parse discount essence id: " + split[i] + "; At " + idsStr + "; Key: " + key);
			}
			result[i] = id;
		}

		return result;
	}

	#endregion
}
