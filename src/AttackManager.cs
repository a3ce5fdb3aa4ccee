using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum DamageType
{
    Melee,
    Ranged
}

public enum AttackOption
{
    Critical,
    DamagePastShield
}

/// <summary>
/// The options an attack is made with; an option not set is off.
/// </summary>
public class AttackOptions
{
    private readonly HashSet<AttackOption> options = new HashSet<AttackOption>();

    public bool this[AttackOption option]
    {
        get { return options.Contains(option); }
        set
        {
            if (value)
                options.Add(option);
            else
                options.Remove(option);
        }
    }

    public override string ToString()
    {
        return string.Join(", ", options.OrderBy(o => o));
    }
}

public static class AttackManager
{
    /// <summary>
    /// Takes the damage from the target's hit points. The attacker is null for the battlefield's own
    /// hazards; attackId -1 means no shot.
    /// </summary>
    public static void DoAttack(CommonBehaviour attacker, CommonBehaviour target, float damage, DamageType damageType, int attackId, Action<AttackOptions> setupOptions)
    {
        var options = new AttackOptions();
        setupOptions(options);
        target.HitPoints = Mathf.Max(0f, target.HitPoints - damage);
        Debug.Log(string.Format("AttackManager.DoAttack {0} {1} {2} [{3}], hit points left {4}", target.name, damage, damageType, options, target.HitPoints));
    }
}

/// <summary>
/// The bandit truck's bumper.
/// </summary>
public static class CarBumper
{
    public const float Damage = 100f;

    public static float GetDamageForTarget(CommonBehaviour target)
    {
        return Damage;
    }
}
