/*
 * Sends a critical, shield-passing melee attack with no attacker through AttackManager to any
 * living, non-base, non-disintegrated unit whose collider enters this trigger.
 */
using System;

using UnityEngine;

public class BanditTruckBumper : MonoBehaviour
{
	void OnTriggerEnter(Collider collider)
	{
		// Searches this collider's object and its parents, so a hit on any child collider of a
		// unit counts for that unit.
		var victim = collider.GetComponentInParent<CommonBehaviour>();
		if (victim == null) return;

		if (victim.Type == UnitType.Base) return;
		if (victim.Disintegrated) return;
		if (victim.IsDead) return;

		var damage = CarBumper.GetDamageForTarget(victim);
		AttackManager.DoAttack(null, victim, damage, DamageType.Melee, -1, (o) =>
		{
			o[AttackOption.Critical] = true;
			o[AttackOption.DamagePastShield] = true;
		});
	}
}
