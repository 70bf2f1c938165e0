namespace BelraLix
{
    /// <summary>The arithmetic a <see cref="Fenwick{T, TMath}"/> tree sums its values with.</summary>
    internal interface IFenwickMath<T>
    {
        T Add(T a, T b);

        T Subtract(T a, T b);

        bool Less(T a, T b);
    }
}
