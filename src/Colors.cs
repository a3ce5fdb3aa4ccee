using System.Collections.Generic;
using UnityEngine;

public static class Colors
{
    /// <summary>
    /// The text color of a battle button's cost, by the resource the unit is paid with.
    /// </summary>
    public static Dictionary<CreatureTemplate.ResourceType, Color> ActiveBattleButtonColors { get; } =
        new Dictionary<CreatureTemplate.ResourceType, Color>
        {
            { CreatureTemplate.ResourceType.Energy, new Color(1f, 0.85f, 0.2f, 1f) },
            { CreatureTemplate.ResourceType.Fuel, new Color(0.4f, 0.8f, 1f, 1f) },
        };
}
