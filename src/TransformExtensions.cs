/*
 * Changes only a transform's local Y, keeping its local X and Z.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void SetLocalY(this Transform transform, float y)
    {
        var position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }
}
