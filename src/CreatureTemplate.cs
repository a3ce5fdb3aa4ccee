using System;
using System.Collections.Generic;

/// <summary>
/// A unit of the shipped config ("unit_&lt;type&gt;"): the player rank it needs, its price in an
/// in-game currency (0 = free) and what it costs in battle.
/// </summary>
public class CreatureTemplate
{
    /// <summary>
    /// Values are save data. Human persons are 1..99, human items 100..199, anything else other.
    /// </summary>
    public enum CreatureType
    {
        None = 0,
        Rifleman = 1,
        Medic = 2,
        Mechanic = 3,
        Sniper = 4,
        Medkit = 100,
        Barrel = 101,
        Molotov = 102
    }

    /// <summary>
    /// The battle resource a unit is paid with.
    /// </summary>
    public enum ResourceType
    {
        Energy,
        Fuel
    }

    public class CostInfo
    {
        public int Amount { get; set; }
        public ResourceType Resource { get; set; }
    }

    public class BuyConditionInfo
    {
        public InGameCurrencies Currency { get; set; }
        public int Price { get; set; }
    }

    public CreatureTemplate(CreatureType unitId, Dictionary<string, object> values)
    {
        UnitId = unitId;
        RequiredRank = int.Parse((string)values["rank"]);
        BuyCondition = new BuyConditionInfo
        {
            Currency = (InGameCurrencies)Enum.Parse(typeof(InGameCurrencies), (string)values["currency"]),
            Price = int.Parse((string)values["price"])
        };
        Cost = new CostInfo
        {
            Resource = (ResourceType)Enum.Parse(typeof(ResourceType), (string)values["resource"]),
            Amount = int.Parse((string)values["cost"])
        };
    }

    public CreatureType UnitId { get; private set; }
    public int RequiredRank { get; private set; }
    public BuyConditionInfo BuyCondition { get; private set; }
    public CostInfo Cost { get; private set; }
}
