/*
 * Shakes the battle camera on a bullet shot, passing ShakeAnimation the transform, its current
 * local position and a fixed strength.
 */
using UnityEngine;

/// <summary>
/// The battle camera.
/// </summary>
public class CameraController : MonoBehaviour
{
    private const float BulletShotShakeStrength = 0.2f;

    private readonly ShakeAnimation shake = new ShakeAnimation();

    public void ShakeOnBulletShot()
    {
        shake.Shake(transform, transform.localPosition, BulletShotShakeStrength);
    }
}
