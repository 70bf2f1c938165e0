using UnityEngine;

namespace BelraLix
{
    /// <summary>How text-related geometry is filled: one solid colour.</summary>
    public readonly struct TextPaint
    {
        public readonly Color32 color;

        private TextPaint(Color32 color) => this.color = color;

        public static TextPaint Solid(Color color) => new TextPaint(color);
    }
}
