/*
 * This is a write-only view. Progress sets the filler's fill amount, Text sets the label, and
 * IsTransparentBackground switches the background's alpha between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private Image filler;
    [SerializeField] private TextV2 text;

    public bool IsTransparentBackground
    {
        set { background.SetAlpha(value ? 0f : 1f); }
    }

    public float Progress
    {
        set { filler.fillAmount = value; }
    }

    public string Text
    {
        set { text.text = value; }
    }
}
