using DG.Tweening;
using UnityEngine;

/// <summary>
/// A short jolt: the target moves aside by the strength, to the other side, and back to its start.
/// </summary>
public class ShakeAnimation
{
    private const float StepDuration = 0.05f;
    private const float StrengthScale = 5f;

    public void Shake(Transform target, Vector3 startLocalPosition, float strength)
    {
        var offset = new Vector3(strength * StrengthScale, strength * StrengthScale, 0);
        DOTween.Sequence()
            .Append(target.DOLocalMove(startLocalPosition + offset, StepDuration, false))
            .Append(target.DOLocalMove(startLocalPosition + offset * -1f, StepDuration, false))
            .Append(target.DOLocalMove(startLocalPosition, StepDuration, false));
    }
}
