/*
 * Lamp whose Lighting value is clamped to 0..1 and used as the alpha of its lit image; for
 * example, setting 1.4 stores 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class RouletteLamp : MonoBehaviour
{
    [SerializeField]
    private Image imageOn;
    private float lighting;

    public float Lighting
    {
        get { return lighting; }
        set
        {
            lighting = Mathf.Clamp01(value);
            imageOn.SetAlpha(lighting);
        }
    }

    public RectTransform Rect
    {
        get { return (RectTransform)transform; }
    }
}
