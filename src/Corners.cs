using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The arrow of a popup, pointing from the content's top or bottom edge at what opened it.
/// </summary>
public class Corners : MonoBehaviour
{
    public enum CornerType
    {
        top,
        bottom
    }

    public void Init(CornerType cornerType, HorizontalLayoutGroup content, bool flipX, bool flipY)
    {
        var contentRect = (RectTransform)content.transform;
        var halfHeight = contentRect.sizeDelta.y / 2;
        transform.localPosition = content.transform.localPosition + new Vector3(0, cornerType == CornerType.top ? halfHeight : -halfHeight, 0);
        transform.localScale = new Vector3(flipX ? -1 : 1, flipY ? -1 : 1, 1);
    }
}
