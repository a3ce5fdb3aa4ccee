using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup listing items with their amounts, with its arrow pointing at what opened it.
/// </summary>
public class PutItemMenu : CommonMenu
{
    [SerializeField] private HorizontalLayoutGroup content;
    [SerializeField] private Corners corners;
    [SerializeField] private TextV2 captionText;
    [SerializeField] private TextV2 itemsText;
    [SerializeField] private Button closeButton;

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(RaiseMenuClosed);
    }

    /// <summary>
    /// The items are only listed; every caller passes a null put callback, so none is wired.
    /// </summary>
    public void Init(Dictionary<CreatureTemplate.CreatureType, int> items, Action<CreatureTemplate.CreatureType> itemPut, Vector3 position, Corners.CornerType cornerType, string caption = null)
    {
        content.transform.localPosition = position;
        corners.Init(cornerType, content, false, cornerType == Corners.CornerType.bottom);
        captionText.gameObject.SetActive(caption != null);
        captionText.text = caption;
        itemsText.text = string.Join("\n", items.Select(i => string.Format("{0}: {1}", i.Key, i.Value)).ToArray());
    }
}
