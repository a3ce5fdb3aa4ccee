using UnityEngine;

/// <summary>
/// While enabled, bobs its object up and down from where it stood when enabled.
/// </summary>
public class JumpingAnimation : MonoBehaviour
{
    private const float Height = 6f;
    private const float Speed = 5f; // radians per second

    private float baseY;
    private float time;

    private void OnEnable()
    {
        baseY = transform.localPosition.y;
        time = 0f;
    }

    private void Update()
    {
        time += Time.deltaTime;
        transform.SetLocalY(baseY + Mathf.Abs(Mathf.Sin(time * Speed)) * Height);
    }

    private void OnDisable()
    {
        transform.SetLocalY(baseY);
    }
}
