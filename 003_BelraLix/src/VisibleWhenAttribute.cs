using System;

namespace BelraLix
{
    /// <summary>Shows a field in the inspector only while the named field of the same object holds the value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VisibleWhenAttribute : Attribute
    {
        public VisibleWhenAttribute(string field, string value)
        {
            Field = field;
            Value = value;
        }

        public string Field { get; }

        public string Value { get; }
    }
}
