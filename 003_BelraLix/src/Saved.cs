namespace BelraLix
{
    /// <summary>
    /// A value a behavior replaces while it is enabled: Capture keeps the one it replaces and
    /// hands on the new one, Restore gives the kept one back.
    /// </summary>
    public struct Saved<T>
    {
        private T previous;
        private bool captured;

        public T Capture(T current, T replacement)
        {
            // A second capture without a restore keeps the first value, the one to go back to.
            if (!captured)
            {
                previous = current;
                captured = true;
            }
            return replacement;
        }

        public T Restore()
        {
            captured = false;
            T value = previous;
            previous = default;
            return value;
        }
    }
}
