using UnityEngine;

/// <summary>
/// The burst of coins shown when the roulette places its reward. The particle art is not on the
/// stand-in host, so it is a blank object.
/// </summary>
public class FlyingMoneyExplosion : MonoBehaviour
{
}
