/*
 * Offers items in config order and skips any item whose ID is in the all-time shown list, so an
 * item recorded as shown is never offered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DiscountSequenceStart : Discount.ISequence
{
	#region Properties

	public List<Discount.ISequenceItem> Discounts { get; private set; }

	#endregion

	#region Methods

	public bool IsElementAvailable(Discount.ISequenceItem item, Discount.IManager controller)
	{
		if (controller.ShowedDiscountsIds_All.Contains(item.ID))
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
		return Discounts.Where(d => IsElementAvailable(d, controller));
	}

	public Discount.ISequenceItem SelectNext(IEnumerable<Discount.ISequenceItem> available)
	{
		// Takes the first available item. First throws InvalidOperationException when none is
		// available.
		return available.First();
	}

	public void Init(List<Discount.ISequenceItem> discounts)
	{
		Discounts = discounts;
	}

	#endregion
}
