/*
 * Offers items not yet shown in the current iteration and picks among them by weight through
 * DropManager.GenerateDrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DiscountSequenceRandom : Discount.ISequence
{
	#region Properties

	public List<Discount.ISequenceItem> Discounts { get; private set; }

	#endregion

	#region Methods

	public bool IsElementAvailable(Discount.ISequenceItem item, Discount.IManager controller)
	{
		if (controller.ShowedDiscountsIds_CurrentIteration.Contains(item.ID))
		{
			return false;
		}

		if (!item.IsAvailable)
		{
			return false;
		}

		return true;
	}

	public IEnumerable<Discount.ISequenceItem> FindAvailable(Discount.IManager controller)
	{
		// The query is lazy, so availability is checked again each time the result is enumerated.
		return Discounts.Where(d => IsElementAvailable(d, controller));
	}

	public Discount.ISequenceItem SelectNext(IEnumerable<Discount.ISequenceItem> available)
	{
		// Copied to a list once, so the count and the indexed lookups see the same items.
		var availableList = available.ToList();
		return DropManager.GenerateDrop<Discount.ISequenceItem>(availableList.Count, index => availableList[index], index => availableList[index].Weight);
	}

	public void Init(List<Discount.ISequenceItem> discounts)
	{
		Discounts = discounts;
	}

	#endregion
}
