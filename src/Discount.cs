/*
 * Defines the contracts of the discount system. A config loader builds a sequence of weighted
 * items, and an item picks one of its available elements and wraps it in a saved discount with an
 * end time. The manager records which item IDs were shown. Element types are created from their
 * enum value through CreateElementByType, both when parsing config and when restoring a save.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class Discount
{
	public static void Log(string message)
	{
		// Production builds log nothing. Other builds write to the Unity console and, when the
		// debug-discounts save flag is set, also to the debug menu.
		if (Game.IsProduction)
			return;
		var msg = "Discount: " + message;
		UnityEngine.Debug.Log(msg);
		if (Settings.Instance.LocalSave.IsDebugDiscounts)
			DebugMenuDiscounts.Log(msg);
	}

	public static IElement CreateElementByType(ElementType elementType)
	{
		switch (elementType)
		{
			case ElementType.CoinsUnit:
				return new DiscountCoinsUnit();
			case ElementType.ShopBundle:
				return new DiscountShopBundle();
		}
		// ElementType.None and any unmapped value reach this throw.
		throw new Exception("Invalid Discount.ElementType: " + elementType);
	}

	public enum ElementType
	{
		None,
		ShopBundle,
		CoinsUnit
	}

	public enum Sequence
	{
		None,
		Start,
		Random
	}

	public interface IConfigLoader
	{
		ISequence Load(Dictionary<string, object> dict, Sequence sequenceType);
	}

	public interface IElement
	{
		ElementType DiscountType { get; }
		int Weight { get; }
		int DiscountValue { get; }

		bool IsAvailable { get; }

		void Resolve();

		/// <summary>
		/// essenceId and elementId select the config keys of one element inside one item.
		/// </summary>
		void ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId);
		void Load(string content, int visualDiscount);

		string Serialize();
	}

	public interface ISavingDiscount
	{
		IElement Element { get; set; }
		DateTime ExpectedEnd { get; set; }
		TimeSpan OnCompleteCooldown { get; set; }

		JObject CreateJObject();
		void Load(JObject obj);

		int ApplyToPrice(int price);
	}

	public interface ISequence
	{
		List<ISequenceItem> Discounts { get; }

		void Init(List<ISequenceItem> discounts);
		bool IsElementAvailable(ISequenceItem item, IManager controller);
		IEnumerable<ISequenceItem> FindAvailable(IManager controller);
		ISequenceItem SelectNext(IEnumerable<ISequenceItem> available);
	}

	public interface ISequenceItem
	{
		int ID { get; }
		int Weight { get; }
		TimeSpan Duration { get; }
		TimeSpan OnCompleteCooldown { get; }
		List<IElement> Elements { get; }
		bool IsAvailable { get; }

		ISavingDiscount CreateSavingDiscount(DateTime now);
	}

	public interface IManager : SaveGame.ISaveable
	{
		event Action DiscountChanged;

		ISavingDiscount CurrentDiscount { get; }

		List<int> ShowedDiscountsIds_CurrentIteration { get; }
		List<int> ShowedDiscountsIds_All { get; }

		string DiscountPercentText { get; }

		void Init();
		void ProcessDiscounts();

		void RemoveCurrentDiscount();
	}
}
