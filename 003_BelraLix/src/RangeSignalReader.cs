using System;

namespace BelraLix
{
    /// <summary>A range's signals as they are now: its interaction state and its progress values.</summary>
    public readonly struct RangeSignalReader
    {
        private readonly RangeState state;
        private readonly float[] scalars;

        public RangeSignalReader(RangeState state, float[] scalars)
        {
            this.state = state;
            this.scalars = scalars;
        }

        /// <summary>A flag signal read as bool, a progress signal as float; a progress never reported is 0.</summary>
        public T Get<T>(RangeSignal signal)
        {
            if (signal.IsScalar)
            {
                if (typeof(T) != typeof(float)) throw new InvalidOperationException("A progress signal is read as float.");
                float value = scalars != null && signal.scalar < scalars.Length ? scalars[signal.scalar] : 0f;
                return (T)(object)value;
            }
            if (typeof(T) != typeof(bool)) throw new InvalidOperationException("An interaction signal is read as bool.");
            return (T)(object)((state & signal.state) != 0);
        }
    }
}
