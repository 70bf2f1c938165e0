using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// A LaTeX length as used by the table preamble and layout (<c>1.33em</c>, <c>50pt</c>, <c>0.4\textwidth</c>): em lengths scale with the font size, pixel lengths with the pixel size, and width lengths are a fraction of the available width.
    /// </summary>
    internal readonly struct LatexLength
    {
        public readonly float value;
        public readonly LatexLengthUnit unit;

        public LatexLength(float value, LatexLengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// Lengths built here always use em units, so they scale with the font size.
        /// </summary>
        public static LatexLength Em(float value) => new LatexLength(value, LatexLengthUnit.Em);

        /// <summary><c>true</c> when the length is a fraction of the available width rather than an absolute size.</summary>
        public bool IsWidthFraction => unit == LatexLengthUnit.Width;

        /// <summary>
        /// The length scaled by <paramref name="availableWidth"/> for width fractions, <paramref name="pixel"/> for pixel lengths and <paramref name="emSize"/> otherwise.
        /// </summary>
        public float Resolve(float emSize, float availableWidth = 0f, float pixel = 1f)
        {
            switch (unit)
            {
                // A width length is a fraction: 0.4 with an available width of 500 resolves to
                // 200.
                case LatexLengthUnit.Width:
                    return value * availableWidth;
                case LatexLengthUnit.Pixel:
                    return value * pixel;
                // Any unit other than Width and Pixel resolves against emSize, e.g. 1.5 with an
                // emSize of 20 gives 30.
                default:
                    return value * emSize;
            }
        }
    }
}
