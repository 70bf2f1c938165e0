using System;

namespace BelraLix
{
    /// <summary>
    /// Marks an override field whose NaN means "inherit"; the values are what the inspector shows when
    /// the field is switched to its own value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InheritableAttribute : Attribute
    {
        public readonly float[] Defaults;

        public InheritableAttribute(params float[] defaults) => Defaults = defaults;
    }
}
