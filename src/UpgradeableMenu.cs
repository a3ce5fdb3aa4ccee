using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary> Класс меню улучшения предмета, реализует логику навигации между предметами </summary>
/// <typeparam name="T">Тип идентификатора улучшаемого предмета</typeparam>
public class UpgradeableMenu<T> : WindowSwitchMenu
                    where T : IFormattable, IConvertible, IComparable {

    /// <summary>
    /// Требуется ли произвести ресинк после закрытия, например, если в процессе улучшения были благоприятные исходы в квестах
    /// </summary>
    public bool NeedSyncOnHide { get; private set; }

    /// <summary>
    /// Зарезервированные предметы, которыми нельзя улучшать или разбирать
    /// </summary>
    public ReservedItems<T> ReservedItems { get; protected set; }

    /// <summary> Предмет, который улучшается </summary>
    protected UpgradeableContent<T> CurrentUpgradeableContent {
        // Each cast assumes the underlying content is an UpgradeableContent<T>; any other content
        // type throws InvalidCastException here.
        get { return (UpgradeableContent<T>)CurrentContent; }
    }

    /// <summary> Предмет, расположенный левее CurrentUpgradeableContent </summary>
    protected UpgradeableContent<T> LeftUpgradeableContent {
        get { return (UpgradeableContent<T>)LeftContent; }
    }

    /// <summary> Предмет, расположенный правее CurrentUpgradeableContent </summary>
    protected UpgradeableContent<T> RightUpgradeableContent {
        get { return (UpgradeableContent<T>)RightContent; }
    }

    /// <summary> Список идентификаторов предметов </summary>
    protected List<T> Essences { get; set; }

    /// <summary> Идентификатор класса улучаемого предмета </summary>
    protected T EssenceId { get; set; }

    public UpgradeableMenu()
    {
        Essences = new List<T>();
    }

    /// <summary>
    /// Показать меню
    /// </summary>
    public override void Show() {
        base.Show();
        // The flag is reset on every show, so a resync request only covers the period since this
        // menu was last opened.
        NeedSyncOnHide = false;
        MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar, true);
        MenuManager.Instance.ShowBar(MenuManager.Bar.BadgesBar, true);
    }

    public void SetNeedSyncOnHide() {
        NeedSyncOnHide = true;
    }

    /// <summary> Обновляет контент меню </summary>
    protected void RefreshContent() {
        CurrentUpgradeableContent.Init(this, EssenceId);
    }

    /// <summary> Инициализирует контент меню </summary>
    protected override void InitContent() {
        UpgradeableContent<T> currentUpgradeableContent = CurrentUpgradeableContent;
        UpgradeableContent<T> leftUpgradeableContent = LeftUpgradeableContent;
        UpgradeableContent<T> rightUpgradeableContent = RightUpgradeableContent;

        // The current content decides which item is being shown; the neighbours are then looked up
        // from its position in Essences.
        EssenceId = currentUpgradeableContent.EssenceId;

        // Items are matched with Equals, so if an id appears twice, the first occurrence decides
        // which neighbours are used.
        int currentIndex = Essences.FindIndex(e => e.Equals(EssenceId));
        // An id that is missing from Essences is treated as a setup error, and the exception lists
        // every known id to make it easy to trace.
        if (currentIndex == -1) {
            throw new Exception(string.Format(@"{0}.InitContent, item '{1}' not found in the list [{2}]",
                                      MenuName, EssenceId,
                                      string.Join(" ", Essences.Select(t => t.ToString()).ToArray())));
        }
        // At the ends of the list the missing neighbour is not initialised, so that slot keeps
        // whatever content it had before; CanMoveLeft and CanMoveRight stop navigation from
        // reaching it.
        if (currentIndex > 0) {
            leftUpgradeableContent.Init(this, Essences[currentIndex - 1]);
        }
        if (currentIndex < Essences.Count - 1) {
            rightUpgradeableContent.Init(this, Essences[currentIndex + 1]);
        }
        // The current item is initialised last, after both neighbours.
        currentUpgradeableContent.Init(this, EssenceId);
    }

    /// <summary> Проверяет, можно ли переключить на содержимое, расположенное левее </summary>
    /// <returns> Да/Нет </returns>
    protected override bool CanMoveLeft() {
        // IndexOf returns -1 for an unknown id, so moving left is refused and moving right is
        // allowed, even when the list is empty.
        return Essences.IndexOf(EssenceId) > 0;
    }

    /// <summary> Проверяет, можно ли переключить на содержимое, расположенное правее </summary>
    /// <returns> Да/Нет </returns>
    protected override bool CanMoveRight() {
        return Essences.IndexOf(EssenceId) < Essences.Count - 1;
    }
}
