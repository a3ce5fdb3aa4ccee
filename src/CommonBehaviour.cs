using UnityEngine;

public enum UnitType
{
    Base,
    Unit
}

/// <summary>
/// Anything on the battlefield that can be attacked. It is dead once its hit points are gone.
/// </summary>
public class CommonBehaviour : MonoBehaviour
{
    public UnitType Type { get; set; }
    public bool Disintegrated { get; set; }
    public float HitPoints { get; set; }

    public bool IsDead
    {
        get { return HitPoints <= 0f; }
    }
}

/// <summary>
/// A unit fighting on the battlefield.
/// </summary>
public class CommonUnitBehaviour : CommonBehaviour
{
}
