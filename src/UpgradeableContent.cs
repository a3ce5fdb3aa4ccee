using System;

/// <summary>
/// A page of an UpgradeableMenu showing one item.
/// </summary>
public class UpgradeableContent<T> : WindowSwitchContent
    where T : IFormattable, IConvertible, IComparable
{
    public T EssenceId { get; private set; }

    public virtual void Init(UpgradeableMenu<T> menu, T essenceId)
    {
        EssenceId = essenceId;
    }
}

/// <summary>
/// Items kept back from upgrading and dismantling.
/// </summary>
public class ReservedItems<T> : System.Collections.Generic.HashSet<T>
    where T : IFormattable, IConvertible, IComparable
{
}
