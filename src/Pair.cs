/// <summary>
/// Holds two values of any types, set only by its constructor.
/// </summary>
public class Pair<T1, T2>
{
    public Pair(T1 elem1, T2 elem2)
    {
        Elem1 = elem1;
        Elem2 = elem2;
    }

    public T1 Elem1 { get; private set; }
    public T2 Elem2 { get; private set; }
}
